using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using System;
using System.Text;

namespace Alerts
{
    internal class CredentialRecord
    {
        private const int TAG_KIND = 0;
        private const int TAG_LABEL = 1;
        private const int TAG_PAYLOAD = 2;

        private const byte VERSION = 1;

        private int kind;
        private string label;
        private string payload;

        private readonly string rawValue;

        internal int Kind { get => kind; private set => kind = value; }
        internal string Label { get => label; private set => label = value; }
        internal string Payload { get => payload; private set => payload = value; }

        private CredentialRecord()
        {
            Kind = 0;
        }

        private CredentialRecord(string hexString)
        {
            try
            {
                if (string.IsNullOrEmpty(hexString))
                {
                    throw new NotificationSDKServerException(-5402);
                }

                if (!HexCodec.IsHexString(hexString))
                {
                    throw new NotificationSDKServerException(-5401);
                }

                if (hexString.Length % 2 != 0)
                {
                    throw new NotificationSDKServerException(-5401);
                }

                var data = HexCodec.FromHexString(hexString);

                var length = data.Length;
                var offset = 0;
                if (data[offset++] != VERSION)
                {
                    throw new NotificationSDKServerException(-5403);
                }
                while (offset < length)
                {
                    var tag = data[offset++];
                    if (offset + 2 > length)
                    {
                        throw new NotificationSDKServerException(-5403);
                    }
                    var size = (ushort)(((data[offset] << 8) & 0xff00) | (data[offset + 1] & 0xff));
                    offset += 2;
                    if (size == 0 || size + offset > length)
                    {
                        throw new NotificationSDKServerException(-5403);
                    }
                    switch (tag)
                    {
                        case TAG_KIND:
                            if (size == 1)
                            {
                                Kind = data[offset];
                            }
                            else
                            {
                                throw new NotificationSDKServerException(-5403);
                            }
                            break;
                        case TAG_LABEL:
                            Label = Encoding.UTF8.GetString(data, offset, size);
                            Label = Label.Replace("\"", string.Empty).ToUpper();
                            break;
                        case TAG_PAYLOAD:
                            Payload = Encoding.UTF8.GetString(data, offset, size);
                            break;
                        default:
                            throw new NotificationSDKServerException(-5403);
                    }
                    offset += size;
                }

                Validate();

                rawValue = hexString;
            }
            catch (NotificationSDKServerException f)
            {
                throw f;
            }
            catch (Exception)
            {
                throw new NotificationSDKServerException(-5403);
            }
        }

        internal static CredentialRecord Parse(string hexString)
        {
            return new CredentialRecord(hexString);
        }

        private void Validate()
        {
            var currentKind = Kind;
            switch (currentKind)
            {
                case 1:
                    if (Label != null || Payload == null)
                    {
                        throw new NotificationSDKServerException(-5403);
                    }
                    break;
                case 2:
                    if (Label == null || Payload != null)
                    {
                        throw new NotificationSDKServerException(-5403);
                    }
                    break;
                default:
                    throw new NotificationSDKServerException(-5403);
            }
        }

        internal string GetRawValue()
        {
            return rawValue;
        }
    }
}
