using System;
using System.Text;

namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions
{
	/// <summary>
	/// The Notification Server SDK exception
	/// </summary>
	/// <seealso cref="System.Exception" />
	public class NotificationSDKServerException : Exception
	{
		/// <summary>
		/// Gets the error code.
		/// </summary>
		/// <value>
		/// The error code.
		/// </value>
		public int ErrorCode
		{
			get; private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationSDKServerException"/> class.
		/// </summary>
		/// <param name="errorCode">The error code.</param>
		public NotificationSDKServerException(int errorCode) : base()
		{
			ErrorCode = errorCode;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationSDKServerException"/> class.
		/// </summary>
		/// <param name="errorCode">The error code.</param>
		/// <param name="cause">The cause.</param>
		public NotificationSDKServerException(int errorCode, Exception cause) : base(ErrorMessage(cause), cause)
		{
			ErrorCode = errorCode;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationSDKServerException"/> class.
		/// </summary>
		/// <param name="errorCode">The error code.</param>
		/// <param name="cause">The cause.</param>
		public NotificationSDKServerException(int errorCode, String cause) : base(cause)
		{
			ErrorCode = errorCode;
		}

		/// <summary>
		/// Creates an error message from a cause exception.
		/// </summary>
		/// <param name="cause">The cause.</param>
		/// <returns>The created error message.</returns>
		private static string ErrorMessage(Exception cause)
		{
			return new StringBuilder(cause.Message).ToString();
		}
	}
}
