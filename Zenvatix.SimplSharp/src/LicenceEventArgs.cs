/*
 * Carries the outcome of a licence check to event handlers: validity, expiry, a numeric level and
 * a LicenceResult state, each kept in a private field read and written through paired Get and Set
 * methods.
 */
#region Using Directives

using System;

#endregion

internal sealed class LicenceEventArgs : EventArgs {

	#region Fields

	private bool isValid;

	private bool isExpired;

	private int level;

	private LicenceResult result;

	#endregion

	#region Constructors

	/// <summary>
	/// A fresh instance reports false, false, zero and LicenceResult.Valid, the enum's first
	/// member, until the setters run.
	/// </summary>
	public LicenceEventArgs() { }

	#endregion

	#region Properties

	public bool GetIsValid() => this.isValid;

	public void SetIsValid(bool value) => this.isValid = value;

	public bool GetIsExpired() => this.isExpired;

	public void SetIsExpired(bool value) => this.isExpired = value;

	public int GetLevel() => this.level;

	public void SetLevel(int value) => this.level = value;
	/// <summary>Gets or sets the result.</summary>
	/// <value>The result.</value>
	public LicenceResult GetResult() => this.result;

	public void SetResult(LicenceResult value) => this.result = value;

	#endregion
}
