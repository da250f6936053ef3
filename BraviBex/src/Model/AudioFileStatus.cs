namespace BraviBex.Model
{
	/// <summary>
	/// StatusId values of an audio file in a conversion, from the ids AbstractFile.Status names.
	/// </summary>
	public enum AudioFileStatus
	{
		FILENOTFOUND = -1,
		DUMMY = 3,
		CONVERTED = 5
	}

	/// <summary>
	/// StatusId of a file just read (AbstractFile.Status: 0 "NotResolved").
	/// </summary>
	public enum StatusType
	{
		New = 0
	}

	/// <summary>
	/// Tag of a file whose format is unknown (AbstractFile.ResetValues sets -1).
	/// </summary>
	public enum TagTypes
	{
		Undefined = -1
	}
}
