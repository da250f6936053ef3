namespace BraviBex.Model {
  /// <summary>
  /// Represents an available frame rate.
  /// </summary>
  public class FrameRateClass {
    /// <summary>
    /// Both fields are set only by the constructor and have no setters, so an instance never
    /// changes after it is built.
    /// </summary>
    private int FFrameRateId;
    private string FFrameRate;
    /// <summary>
    /// Gets the name of the frame rate.
    /// </summary>
    public string FrameRate { get { return FFrameRate; } }
    /// <summary>
    /// Gets the unique ID of the frame rate.
    /// </summary>
    public int FrameRateID { get { return FFrameRateId; } }
    /// <summary>
    /// Initializes a new instance of the FrameRateClass with the specified frame rate and ID.
    /// </summary>
    /// <param name="aFrameRate">The name of the frame rate.</param>
    /// <param name="anID">The unique ID of the frame rate.</param>
    public FrameRateClass(string aFrameRate, int anID) {
      // The ID and the name are stored as given, with no check for range or for duplicates against
      // other instances.
      FFrameRateId = anID;
      FFrameRate = aFrameRate;
    }
    /// <summary>
    /// Outputs a string-representation of the frame rate.
    /// </summary>
    /// <returns>A string-representation of the object; same as FrameRate.</returns>
    public override string ToString() {
      // Returning the name makes an instance show as its frame rate text when it is bound directly
      // to a list control.
      return FrameRate;
    }
  }
}
