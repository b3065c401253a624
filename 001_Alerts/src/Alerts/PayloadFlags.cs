/*
 * Bit values for a payload's flags byte; Compressed and Encrypted combine as 3.
 */
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;

namespace Alerts
{
   internal static class PayloadFlags
   {
      public const int None = 0;

      public const int Compressed = 1;

      public const int Encrypted = 2;
   }
}
