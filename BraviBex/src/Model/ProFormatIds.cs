namespace BraviBex.Model
{
	/// <summary>
	/// Project.FormatID values that the conversion tells session formats apart by. Where a format of this
	/// program sets the id, the value is that id; the others are formats this program doesn't write.
	/// </summary>
	public static class ProFormatIds
	{
		public const string CubaseSong = "CubaseSong";
		public const string CubaseWay = "CubaseWay";
		public const string CubaseWork = "CubaseWork";
		public const string DigitalPerformerSession = "DigitalPerformerSession";
		public const string Fairlight = "Fairlight";
		public const string JazMcl = "JazMcl";
		public const string NuendoFile = "NUENDO_1_0";
		public const string ProTools6Session = FormatInfo.FormatIDProTools51;
		public const string ProToolsSession = FormatInfo.FormatIDProTools70;
		public const string ProjectFiveFile = "ProjectFiveFile";
		public const string PyramixSession = "PyramixSession";
		public const string PyramixVirtualTracksLite = "PyramixVirtualTracksLite";
		public const string PyramixVirtualTracksSession = "PyramixVirtualTracksSession";
		public const string Soundscape = "SoundscapePro";
		public const string TFF = "TFF";
		public const string TFF6 = "TFF6";
		public const string TFF8 = "TFF8";
		public const string TFF15 = "TFF15";
	}
}
