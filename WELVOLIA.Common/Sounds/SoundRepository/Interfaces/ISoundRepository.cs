namespace WELVOLIA.Common.Sounds.SoundRepository.Interfaces
{
  using System.Collections.Generic;
  using WELVOLIA.Common.Sounds.SoundEntity.Interfaces;

  public interface ISoundRepository
  {
    /// <summary>
    /// Sound Insert in the database
    /// </summary>
    /// <param name="Sound"></param>
    /// <returns></returns>
    long DB_InsertSound(ISound Sound);

    /// <summary>
    /// Delete sound from the database
    /// </summary>
    /// <param name="SoundId"></param>
    void DB_DeleteSound(long SoundId);

    /// <summary>
    /// Get a specific sound by its Id
    /// </summary>
    /// <param name="SoundId"></param>
    /// <returns></returns>
    ISound DB_GetSoundById(long SoundId);

    /// <summary>
    /// Get a specific sound by its Sound Md5 hash
    /// </summary>
    /// <param name="HashId"></param>
    /// <returns></returns>
    long DB_GetSoundByHash(byte[] HashId);

    /// <summary>
    /// Get all sounds from database
    /// </summary>
    /// <returns></returns>
    List<ISound> DB_GetAllSounds();

  }
}
