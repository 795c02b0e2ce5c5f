/*
 * Reports an attempt to open a device for sharing: on success it holds the manual pairing code,
 * the QR payload and a UTC expiry; on failure it holds a status and a message.
 */
using System;

namespace Zenvatix.Matter.Control.Control
{
	public class SharingResult
	{
		public SharingStatus Status { get; set; }
		public string ManualCode { get; set; }
		public string QrPayload { get; set; }
		public DateTime ExpiresAtUtc { get; set; }
		public string Message { get; set; }

		internal static SharingResult Opened(string manualCode, string qrPayload, DateTime expiresAtUtc)
		{
			return new SharingResult
			{
				Status = SharingStatus.Opened,
				ManualCode = manualCode,
				QrPayload = qrPayload,
				ExpiresAtUtc = expiresAtUtc
			};
		}

		/// <summary>
		/// ManualCode and QrPayload stay null and ExpiresAtUtc keeps default(DateTime), so check
		/// Status before reading them.
		/// </summary>
		internal static SharingResult Fail(SharingStatus status, string message)
		{
			return new SharingResult
			{
				Status = status,
				Message = message
			};
		}
	}
}
