using System;
using System.Collections.Generic;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;

namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server
{
   /// <summary>
   /// Defines class to send notification and add new notification server compatibility
   /// </summary>
   public interface INotificationSDKServer
   {
      #region Events
      /// <summary>
      /// Triggered when an error occurs
      /// </summary>
      event SendNotificationErrorDelegate OnSendNotificationError;

      /// <summary>
      /// Triggered when a notification is correctly sent
      /// </summary>
      event SendNotificationSuccessDelegate OnSendNotificationSuccess;
      #endregion

      #region Class members
      /// <summary>
      /// Sends notification to target
      /// </summary>
      /// <param name="zenmerexNotificationIdentifier">the target token to send the notification to</param>
      /// <param name="notification">the notification to be sent</param>
      void SendNotification(string zenmerexNotificationIdentifier, Notification notification);

      /// <summary>
      /// Halts the execution until all pending notifications have been sent or the SDK encountered an error and decided to stop
      /// </summary>
      /// <remarks>If the function times out, some of the errors related to the timeout will be sent using OnSendNotificationError</remarks>
      void AwaitSendTerminationAndFinish();

      /// <summary>
      /// Get iOS inactive devices
      /// </summary>
      /// <returns>A map of inactive devices and their corresponding dates</returns>
      [System.Obsolete("GetInactiveDevices is no longer supported by Apple. This function will return null")]
      Dictionary<string, DateTime> GetIOSInactiveDevices();

      /// <summary>
      /// Gets platform name given the notification identifier
      /// </summary>
      /// <param name="zenmerexNotificationIdentifier">the target token to send the notification to</param>
      /// <returns>platform name</returns>
      NotificationSDKServerPlatformNames GetPlatformName(string zenmerexNotificationIdentifier);

      /// <summary>
      /// Gets payload length for given platform name
      /// </summary>
      /// <param name="notification">the notification message to get the payload length</param>
      /// <param name="platformName">platform name to be used to get payload length</param>
      /// <returns>payload length</returns>
      int GetPayloadLength(Notification notification, NotificationSDKServerPlatformNames platformName);
      #endregion
   }
   #region Delegates
   /// <summary>
   /// This delegate is used when an error is triggered by the notification sdk server
   /// </summary>
   /// <param name="notificationTrackingIdentifier">The notification tracking identifier for the notification which resulted in an exception being thrown</param>
   /// <param name="zenmerexNotificationIdentifier">Zenmerex notification identifier for which the error has occurred</param>
   /// <param name="e">the exception describing the error and related details</param>
   public delegate void SendNotificationErrorDelegate(int notificationTrackingIdentifier,
                                                      string zenmerexNotificationIdentifier,
                                                      NotificationSDKServerException e);

   /// <summary>
   /// This delegate is used when a notification has been correctly sent
   /// </summary>
   /// <param name="notificationTrackingIdentifier">the notification tracking identifier for the notification which was sent</param>
   /// <param name="zenmerexNotificationIdentifier">Zenmerex notification identifier to which the notification was sent</param>
   public delegate void SendNotificationSuccessDelegate(int notificationTrackingIdentifier,
                                                        string zenmerexNotificationIdentifier);
   #endregion
}
