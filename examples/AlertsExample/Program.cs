// Sends one notification to Android devices and prints every event.
// Usage: AlertsExample <service-account.json> <title> <subject> <content> <identifier>...
using System;
using System.Linq;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;

// At least one identifier must follow the four fixed arguments. With fewer, the usage line is
// printed and the program exits with 2 before any credentials file is read.
if (args.Length < 5)
{
    Console.Error.WriteLine("usage: AlertsExample <service-account.json> <title> <subject> <content> <identifier>...");
    return 2;
}

var credentials = new NotificationSDKServerCredentials();
credentials.SetAndroidFirebaseServiceAccountJson(args[0]);
var server = new NotificationSDKServer(credentials);
// Both handlers are attached before the first send, so that no result is missed. Each line starts
// with the tracking identifier and the device identifier, the same keys that the "sending" line
// prints.
server.OnSendNotificationSuccess += (tracking, identifier) => Console.WriteLine($"success {tracking} {identifier}");
server.OnSendNotificationError += (tracking, identifier, e) => Console.WriteLine($"error {tracking} {identifier} {e.ErrorCode} {e.Message}");

foreach (var identifier in args.Skip(4))
{
    // A Notification is built for each identifier, and its TrackingIdentifier is what ties the
    // "sending" line to the later success or error line.
    var notification = new Notification(args[1], args[2], args[3]);
    try
    {
        server.SendNotification(identifier, notification);
        Console.WriteLine($"sending {notification.TrackingIdentifier} {identifier}");
    }
    catch (NotificationSDKServerException e)
    {
        // A send that throws straight away is printed in the same shape as an error event, and the
        // loop moves on to the next identifier.
        Console.WriteLine($"error {notification.TrackingIdentifier} {identifier} {e.ErrorCode} {e.Message}");
    }
}

// The tests read their results only after this call, so waiting here lets every pending event
// print before the exit code 0 is returned.
server.AwaitSendTerminationAndFinish();
return 0;
