/*
 * Converts hexadecimal text to bytes and hands out pseudo-random integers. FromHexString sizes a
 * buffer from the string length and fills it through DecodeHex, which turns each character pair
 * into a byte using HexDigitValue. IsHexString is a separate check that callers can run first.
 * NextRandom keeps one Random per thread, seeded once from a shared cryptographic generator.
 */
using System;
using System.Security.Cryptography;

namespace Alerts
{
     internal class HexCodec
   {
      private static readonly RandomNumberGenerator seedGenerator = RandomNumberGenerator.Create();
      [ThreadStatic]
      private static Random threadRandom = null;
      
      internal static bool IsHexString(string value)
      {
         // Null and empty strings both count as valid hex.
         if (string.IsNullOrEmpty(value))
         {
            return true;
         }
         for(int i = 0; i < value.Length; ++i)
         {
            char c = value[i];
            switch (c)
            {
               case '0':
               case '1':
               case '2':
               case '3':
               case '4':
               case '5':
               case '6':
               case '7':
               case '8':
               case '9':
               case 'A':
               case 'B':
               case 'C':
               case 'D':
               case 'E':
               case 'F':
               case 'a':
               case 'b':
               case 'c':
               case 'd':
               case 'e':
               case 'f':
                  break;
               default:
                  return false;
            }
         }
         return true;
      }
      
      private static byte HexDigitValue(char digit)
      {
         byte r;
         // Assumes the input is already a hex digit. The checks work because '0'-'9' sort below
         // 'A'-'F', which sort below 'a'-'f'; for example 'c' gives 'c'-'a'+10 = 12.
         if (digit >= 'a')
         {
            r = (byte)(digit - 'a' + 10);
         }
         else if (digit >= 'A')
         {
            r = (byte)(digit - 'A' + 10);
         }
         else
         {
            r = (byte)(digit - '0');
         }

         return r;
      }
      
      private static int DecodeHex(string hex, byte[] output, int start)
      {
         byte high=0;
         byte low=0;
         int index;
         // An odd-length string drops its last character, so "ABC" gives one byte, 0xAB.
         int count=hex.Length/2;
         for (index = 0; index < count; index++)
         {
            high = HexDigitValue(hex[index * 2]);
            low = HexDigitValue(hex[index * 2 + 1]);
            // For example "3f" gives high 3 and low 15, and (3<<4)+15 = 63.
            output[index+start] = (byte)((high << 4) + low);
         }
         return count;
      }
      
      internal static byte[] FromHexString(string hex)
      {
         byte[] bytes = null;
         if (hex != null)
         {
            bytes = new byte[hex.Length / 2];
            DecodeHex(hex, bytes, 0);
         }
         return bytes;
      }
      
      private static int NextSeed()
      {
         byte[] buffer = new byte[4];
         seedGenerator.GetBytes(buffer);
         // The mask clears the sign bit and the lowest bit, so the seed is never negative and
         // always even.
         return BitConverter.ToInt32(buffer, 0) & 0x7ffffffe;
      }
      
      internal static int NextRandom()
      {
         // The field is ThreadStatic, so each thread builds its own Random on first use and then
         // reuses it.
         Random random = threadRandom;
         if (random == null)
         {
            int seed;
            // The lock serializes use of the one generator that all threads share.
            lock(seedGenerator)
            {
               seed = NextSeed();
            }
            threadRandom = random = new Random(seed);
         }
         return random.Next();
      }
   }
}
