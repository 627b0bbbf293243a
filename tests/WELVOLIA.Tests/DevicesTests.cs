using System;
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.NoteScanner;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Services;
using Xunit;

namespace WELVOLIA.Tests
{
  public class DevicesTests
  {
    [Fact]
    public void GloryCountsGiveOnlyTheNotesAddedSinceTheLastRead()
    {
      DenominationsCountMapper _mapper = new DenominationsCountMapper();
      Dictionary<String, Int32> _saved = new Dictionary<String, Int32>();

      List<String> _first = _mapper.Map("20,3;50,0;100,1", ref _saved);
      Assert.Equal(new[] { "0,20,3", "2,100,1" }, _first.ToArray());

      List<String> _second = _mapper.Map("20,5;50,0;100,1", ref _saved);
      Assert.Equal(new[] { "0,20,2" }, _second.ToArray());

      Assert.Throws<FormatException>(() => _mapper.Map("20;50,1", ref _saved));
    }

    [Fact]
    public void CardSwipeTypedAsKeysIsSplitIntoTracksAndFields()
    {
      String _swipe = "%B4111111111111111^DOE/JOHN^2512101?;4111111111111111=2512101?";

      Assert.True(MagneticStripe.StartsWithTrackBeginMark(_swipe));
      Assert.True(MagneticStripe.EndsWithTrackEndMark(_swipe));

      String[] _tracks = MagneticStripe.SplitTracks(_swipe);
      Assert.Equal(2, _tracks.Length);
      Assert.Equal(new[] { "B4111111111111111", "DOE/JOHN", "2512101" }, MagneticStripe.SplitFields(_tracks[0]));
      Assert.Equal(new[] { "4111111111111111", "2512101" }, MagneticStripe.SplitFields(_tracks[1]));
      Assert.Empty(MagneticStripe.SplitTracks(null));
    }
  }
}
