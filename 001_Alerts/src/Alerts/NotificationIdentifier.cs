/*
 * Turns a hex string into a versioned identifier and checks that it names exactly one kind of
 * target. The hex is decoded to bytes whose first byte must equal VERSION, followed by records of
 * a tag byte, a two-byte big-endian length and a value. The constructor fills Kind and the two
 * tokens from these records, then Validate enforces the pairing of kind and token. Every failure
 * leaves as a NotificationSDKServerException, and only input that passes every check keeps its hex
 * text for GetRawValue.
 */
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using System;
using System.Text;

namespace Alerts
{
    internal class NotificationIdentifier
    {
        /// <summary>
        /// Record tags; any other tag byte makes parsing fail.
        /// </summary>
        private const int TAG_KIND = 0;
        private const int TAG_DEVICE_TOKEN = 1;
        private const int TAG_REGISTRATION_TOKEN = 2;

        private const byte VERSION = 1;

        private int kind;
        private string deviceToken;
        private string registrationToken;

        private readonly string rawValue;

        internal int Kind { get => kind; private set => kind = value; }
        internal string DeviceToken { get => deviceToken; private set => deviceToken = value; }
        internal string RegistrationToken { get => registrationToken; private set => registrationToken = value; }

        private NotificationIdentifier()
        {
            Kind = 0;
        }

        private NotificationIdentifier(string hexString)
        {
            try
            {
                if (string.IsNullOrEmpty(hexString))
                {
                    throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_NULL);
                }

                if (!HexCodec.IsHexString(hexString))
                {
                    throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INCORRECT_FORMAT);
                }

                // An odd count of hex digits cannot form whole bytes, so it is rejected as a
                // format error before decoding.
                if (hexString.Length % 2 != 0)
                {
                    throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INCORRECT_FORMAT);
                }

                var data = HexCodec.FromHexString(hexString);

                var length = data.Length;
                var offset = 0;
                // For one byte of data the loop below never runs, Kind stays 0 and Validate
                // rejects it.
                if (data[offset++] != VERSION)
                {
                    throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                }
                while (offset < length)
                {
                    var tag = data[offset++];
                    // Each record needs a tag plus two length bytes; a tag in the last byte fails
                    // here instead of reading past the array.
                    if (offset + 2 > length)
                    {
                        throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                    }
                    // Example: length bytes 0x01 0x2C give (0x01 << 8) | 0x2C = 300.
                    var size = (ushort)(((data[offset] << 8) & 0xff00) | (data[offset + 1] & 0xff));
                    offset += 2;
                    // Zero-length values and values running past the data are both rejected, so
                    // every accepted record lies fully inside the array.
                    if (size == 0 || size + offset > length)
                    {
                        throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                    }
                    switch (tag)
                    {
                        case TAG_KIND:
                            // Kind must be a single byte; any longer value is invalid.
                            if (size == 1)
                            {
                                Kind = data[offset];
                            }
                            else
                            {
                                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                            }
                            break;
                        case TAG_DEVICE_TOKEN:
                            DeviceToken = Encoding.UTF8.GetString(data, offset, size);
                            // Quotes are stripped and the token upper-cased, so tokens differing
                            // only in case or quotes parse to the same value.
                            DeviceToken = DeviceToken.Replace("\"", string.Empty).ToUpper();
                            break;
                        case TAG_REGISTRATION_TOKEN:
                            RegistrationToken = Encoding.UTF8.GetString(data, offset, size);
                            break;
                        default:
                            throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                    }
                    // Moves to the next tag; a repeated tag simply overwrites the earlier value.
                    offset += size;
                }

                // Checks run only after all records are read, so the order of records does not
                // matter.
                Validate();

                // Assigned last, so the raw text is kept only when every check passed.
                rawValue = hexString;
            }
            catch (NotificationSDKServerException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any other failure, such as an index error on data that decodes to no bytes or an
                // exception from HexCodec, becomes the generic invalid code.
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
            }
        }

        internal static NotificationIdentifier Parse(string hexString)
        {
            return new NotificationIdentifier(hexString);
        }

        /// <summary>
        /// Kind 1 needs a registration token and no device token, kind 2 needs a device token and
        /// no registration token, and every other kind fails. Example: version, kind 2, one
        /// device-token record passes; adding a registration-token record fails.
        /// </summary>
        private void Validate()
        {
            switch (Kind)
            {
                case 1:
                    if (DeviceToken != null || RegistrationToken == null)
                    {
                        throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                    }
                    break;
                case 2:
                    if (DeviceToken == null || RegistrationToken != null)
                    {
                        throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                    }
                    break;
                default:
                    throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
            }
        }

        /// <summary>
        /// Returns the hex text exactly as passed to Parse, before any token cleanup.
        /// </summary>
        internal string GetRawValue()
        {
            return rawValue;
        }
    }
}
