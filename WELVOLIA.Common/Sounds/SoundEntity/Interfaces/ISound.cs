namespace WELVOLIA.Common.Sounds.SoundEntity.Interfaces
{
  public interface ISound
  {
    //Sound entity in database

    /// <summary>
    /// Sound Id
    /// </summary>
    long SoundId { get; set; }

    /// <summary>
    /// Name of the sound. Filename with extension
    /// </summary>
    string SoundName { get; set; }

    /// <summary>
    /// Sound file extension
    /// </summary>
    string SoundExtension { get; set; }

    /// <summary>
    /// Audio byte stream
    /// </summary>
    byte[] SoundData { get; set; }

    /// <summary>
    /// Audio Md5 hash
    /// </summary>
    byte[] SoundHash { get; set; }

    /// <summary>
    /// Sound length in miliseconds
    /// </summary>
    long SoundLenghtMSeconds { get; set; }

  }
}
