/*
 * Defines the JSON models for the licensing service's replies and wraps a LicenceManager behind
 * the device-licence interface. Newtonsoft.Json maps snake_case keys such as error_code and
 * valid_to onto the properties of DataResponse, LicenceResponse, ValidityInfo and MessageBatch.
 * LicenceDetails carries no JSON attributes and holds its values in plain Get and Set pairs.
 * LicenceChecker fills a ServiceSettings descriptor once in its constructor and passes it to a
 * LicenceManager that it owns. It answers IsLicenced from that manager until Dispose releases it.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Newtonsoft.Json;
#endregion

namespace midaLio {

internal sealed class MessageBatch {

	#region Fields

	private List<ApiMessage> messages;

	#endregion

	#region Constructors
	public MessageBatch() {
		// Starting from an empty list lets callers add to or iterate Messages before any reply
		// fills it.
		this.Messages = new List<ApiMessage>();
	}
	#endregion

	#region Properties

	[JsonProperty("messages")]
	public List<ApiMessage> Messages {
		get => this.messages;
		set => this.messages = value;
	}
	#endregion
}

internal sealed class LicenceChecker : Zenvatix.Matter.Control.IDeviceLicence, IDisposable {

	#region Fields

	private readonly LicenceManager licenceManager;

	#endregion

	#region Constructors

	/// <summary>
	/// Each LicenceChecker builds its own descriptor and manager, and the descriptor is fully set
	/// before the manager is constructed.
	/// </summary>
	public LicenceChecker() {
		var descriptor = new ServiceSettings();
		descriptor.SetSecondaryValue("YOUR_PRODUCT_ID");
		descriptor.SetPrimaryValue("Matter");
		descriptor.SetTertiaryValue("YOUR_LICENCE_SECRET");
		descriptor.SetFlagTwo(true);
		descriptor.SetFlagOne(true);

		this.licenceManager = new LicenceManager(descriptor);
	}

	#endregion

	#region Properties

	/// <summary>
	/// True when the manager allows operation or reports a trial, so a module in trial counts as
	/// licensed. IsInTrial is called only when CanOperate returns false, and every read asks the
	/// manager again instead of caching.
	/// </summary>
	public bool IsLicenced => this.licenceManager.CanOperate() || this.licenceManager.IsInTrial();

	#endregion

	#region Methods

	/// <summary>
	/// The manager is private and created here, so disposing the checker is the only path that
	/// disposes it.
	/// </summary>
	public void Dispose() => this.licenceManager.Dispose();
	#endregion
}

internal sealed class LicenceDetails {

	#region Fields

	private LicenceResult result;

	private int count;

	private bool isEnabled;

	/// <summary>
	/// Both dates stay at DateTime.MinValue until their setters run.
	/// </summary>
	private DateTime startDate;

	private DateTime endDate;

	/// <summary>
	/// Unlike MessageBatch, the list starts null, so callers must check GetItems before iterating.
	/// </summary>
	private List<AuthResponse> items;

	#endregion

	#region Constructors

	public LicenceDetails() { }
	#endregion

	#region Properties

	/// <summary>Gets or sets the licence status.</summary>
	/// <value>The licence status.</value>
	public LicenceResult GetResult() => this.result;

	public void SetResult(LicenceResult value) => this.result = value;
	/// <summary>Gets or sets the count.</summary>
	/// <value>The count.</value>
	public int GetCount() => this.count;

	public void SetCount(int value) => this.count = value;

	public bool GetIsEnabled() => this.isEnabled;

	public void SetIsEnabled(bool value) => this.isEnabled = value;

	public DateTime GetStartDate() => this.startDate;

	public void SetStartDate(DateTime value) => this.startDate = value;

	public DateTime GetEndDate() => this.endDate;

	public void SetEndDate(DateTime value) => this.endDate = value;

	public List<AuthResponse> GetItems() => this.items;

	public void SetItems(List<AuthResponse> value) => this.items = value;

	#endregion
}


internal sealed class ApiMessage {

	#region Fields

	private string messageType;

	private string message;

	#endregion

	#region Constructors
	public ApiMessage() { }
	#endregion

	#region Properties

	[JsonProperty("message_type")]
	public string MessageType {
		get => this.messageType;
		set => this.messageType = value;
	}

	[JsonProperty("message")]
	public string Message {
		get => this.message;
		set => this.message = value;
	}
	#endregion
}

internal sealed class DataResponse {

	#region Fields

	/// <summary>
	/// Stays null when a reply has no data key, so readers must check it before use.
	/// </summary>
	private AuthResponse[] data;

	private string message;

	private string errorCode;

	#endregion

	#region Constructors

	public DataResponse() { }
	#endregion

	#region Properties

	[JsonProperty("data")]
	public AuthResponse[] Data {
		get => this.data;
		set => this.data = value;
	}

	[JsonProperty("message")]
	public string Message {
		get => this.message;
		set => this.message = value;
	}

	[JsonProperty("error_code")]
	public string ErrorCode {
		get => this.errorCode;
		set => this.errorCode = value;
	}
	#endregion
}

internal sealed class ValidityInfo {

	#region Fields

	/// <summary>
	/// Nullable so that a missing or null valid_to leaves null rather than 0, keeping an absent end
	/// date distinct from zero.
	/// </summary>
	private long? validTo;

	private int count;

	#endregion

	#region Constructors

	public ValidityInfo() { }
	#endregion

	#region Properties

	[JsonProperty("valid_to")]
	public long? ValidTo {
		get => this.validTo;
		set => this.validTo = value;
	}

	[JsonProperty("count")]
	public int Count {
		get => this.count;
		set => this.count = value;
	}
	#endregion
}

internal sealed class LicenceResponse {

	#region Fields

	private string message;

	private string errorCode;

	private ValidityInfo data;

	#endregion

	#region Constructors

	public LicenceResponse() { }
	#endregion

	#region Properties

	[JsonProperty("message")]
	public string Message {
		get => this.message;
		set => this.message = value;
	}

	[JsonProperty("error_code")]
	public string ErrorCode {
		get => this.errorCode;
		set => this.errorCode = value;
	}

	[JsonProperty("data")]
	public ValidityInfo Data {
		get => this.data;
		set => this.data = value;
	}
	#endregion
}
}
