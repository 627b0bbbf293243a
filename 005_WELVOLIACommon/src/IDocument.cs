/*
 * A named document holding raw bytes, comparable with other documents through IEquatable.
 */
using System;

namespace WELVOLIA.Common
{
  public interface IDocument : IEquatable<IDocument>
  {
    string Name { get; }
    byte[] Content { get; }
  }
}
