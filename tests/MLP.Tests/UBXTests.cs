/*
 * Builds UBX command text around a CurrentMedia payload. Malformed input must not be AOK, empty or
 * non-music media must be AOK with no song change, and a full music entry must give back every
 * field.
 */
using Xunit;

namespace MLP.Tests
{
	public class UBXTests
	{
		const string Media = "<Data><PSM></PSM><CurrentMedia>{0}</CurrentMedia></Data>";

		static UBX Command(string media)
		{
			return new UBX("UBX bob@example.com 110\r\n" + string.Format(Media, media));
		}

		[Fact]
		public void NullOrMalformedTextIsNotAOK()
		{
			Assert.False(new UBX(null).isAOK());
			Assert.False(new UBX("UBX bob@example.com\r\n" + string.Format(Media, "")).isAOK());
			Assert.False(new UBX("UBX bob@example.com abc\r\n" + string.Format(Media, "")).isAOK());
			Assert.False(new UBX("UBX bob@example.com 110\r\n<Data><PSM></PSM></Data>").isAOK());
			// This splits into three fields, which is neither the single empty field nor the six
			// needed.
			Assert.False(Command(@"\0Music\01").isAOK());
		}

		[Fact]
		public void EmptySwitchedOffOrOtherMediaIsNoSongChange()
		{
			Assert.True(Command("").isAOK());
			Assert.False(Command("").getSongChange());
			// The enabled field is 0, so the song change is false.
			Assert.False(Command(@"\0Music\00\0{0} - {1}\0Title\0Artist\0\0\0").getSongChange());
			Assert.False(Command(@"\0Games\01\0Playing {0}\0Chess\0\0\0").getSongChange());
		}

		[Fact]
		public void AGoodCommandGivesItsFields()
		{
			// Splitting on backslash-zero gives an empty field, Music, 1 and the format, then the
			// title at index 4 and the artist at index 5.
			UBX ubx = Command(@"\0Music\01\0{0} - {1}\0Song Title\0Artist Name\0Album\0\0");
			Assert.True(ubx.isAOK());
			Assert.True(ubx.getSongChange());
			Assert.Equal("bob@example.com", ubx.getContact());
			Assert.Equal(110, ubx.getCode());
			Assert.Equal("Song Title", ubx.getSong());
			Assert.Equal("Artist Name", ubx.getArtist());
		}
	}
}
