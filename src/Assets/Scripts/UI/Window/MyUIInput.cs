using UnityEngine;

public class MyUIInput : UIInput
{
	string exceptChars=string.Empty;

	/// <summary>
	/// These characters go to GetLegalString as exceptions. The default is an empty string.
	/// </summary>
	public void SetExcept(string chars) {
		exceptChars=chars;
	}

	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	new public void Start()
	{
		// Declared with new, so UIInput.Start runs first and then the submit handler is attached.
		base.Start();
		EventDelegate.Add(this.onSubmit, new EventDelegate.Callback(OnSubmit));
	}

	void OnChange() {
	}

	void OnSubmit() {
		var newstr=MyUtils.GetLegalString(this.value, this.label.bitmapFont, true, exceptChars);
		value=Utility.ReplaceSensitiveWords(newstr);
	}

	/// <summary>
	/// Applies the same filtering as submit, for callers that need it without a submit.
	/// </summary>
	public void CheckLegal() {
		var newstr=MyUtils.GetLegalString(this.value, this.label.bitmapFont, true, exceptChars);
		value=Utility.ReplaceSensitiveWords(newstr);
	}
}
