/// <summary>The various potential licence states.</summary>
internal enum LicenceResult {

	/// <summary>Licence is valid.</summary>
	Valid,

	/// <summary>Client not licenced for this product.</summary>
	LicenceInvalid,

	/// <summary>API key is not valid.</summary>
	BadApiKey,

	/// <summary>Customer's account is not valid for client product.</summary>
	InvalidProduct,

	/// <summary>Expired licence.</summary>
	LicenceExpired,

	/// <summary>Revoked customer licence.</summary>
	LicenceRevoked,

	/// <summary>Licence check cannot contact licensing server.</summary>
	NoContact,

	/// <summary>No licence held.</summary>
	Unlicensed,
}
