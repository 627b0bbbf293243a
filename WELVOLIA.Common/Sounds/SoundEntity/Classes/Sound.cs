/*
 * Plain data holder for a stored sound: id, name, extension, raw bytes, hash and length in
 * milliseconds.
 */
using System;
using WELVOLIA.Common.Sounds.SoundEntity.Interfaces;

namespace WELVOLIA.Common.Sounds.SoundEntity.Classes
{

  public class Sound : ISound
  {
    public Int64 SoundId
    {
      get;
      set;
    }


    public String SoundName
    {
      get;
      set;
    }


    public String SoundExtension
    {
      get;
      set;
    }


    public Byte[] SoundData
    {
      get;
      set;
    }


    public Byte[] SoundHash
    {
      get;
      set;
    }


    public Int64 SoundLenghtMSeconds
    {
      get;
      set;
    }


    public Sound()
    {
    }


    /// <summary>
    /// Assigns each value through the ISound interface. The class declares only these public
    /// auto-properties, so the casts set the same properties as the plain names would.
    /// </summary>
    public Sound(Int64 ParamSoundId, String ParamSoundName, String ParamSoundExtension, Byte[] ParamSoundData, Byte[] ParamSoundHash, Int64 ParamSoundLenghtMseconds)
    {
      ((ISound)this).SoundId = ParamSoundId;
      ((ISound)this).SoundName = ParamSoundName;
      ((ISound)this).SoundExtension = ParamSoundExtension;
      ((ISound)this).SoundData = ParamSoundData;
      ((ISound)this).SoundHash = ParamSoundHash;
      ((ISound)this).SoundLenghtMSeconds = ParamSoundLenghtMseconds;
    }
  }

}
