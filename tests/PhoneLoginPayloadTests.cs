/*
 * Checks that PhoneLoginPayload builds a login link from a challenge id and parses back only the
 * two exact link shapes, the https one and the mydeskviewer one.
 */
using pl.elmetix.eViewCore;

namespace eViewTests;

public class PhoneLoginPayloadTests
{
	/// <summary>
	/// 43 characters from letters, digits, - and _; CreateLink rejects a shorter id or one
	/// containing + or /.
	/// </summary>
	private const string Id = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJ0123-_9";

	[Fact]
	public void BothLinkFormsCarryTheChallengeId()
	{
		string link = PhoneLoginPayload.CreateLink(Id);

		Assert.Equal("https://remote-host.example/qr/#login=" + Id, link);
		Assert.True(PhoneLoginPayload.TryParse(link, out string fromFieldLink));
		Assert.Equal(Id, fromFieldLink);
		Assert.True(PhoneLoginPayload.TryParse("mydeskviewer://login/#login=" + Id, out string fromMobileLink));
		Assert.Equal(Id, fromMobileLink);
	}

	/// <summary>
	/// An added query, port, user info, another host, a longer id, another fragment key, or null
	/// each fail, and each of these failures leaves id as an empty string.
	/// </summary>
	[Theory]
	[InlineData("https://remote-host.example/qr/?x=1#login=" + Id)]
	[InlineData("https://remote-host.example:8443/qr/#login=" + Id)]
	[InlineData("https://user@remote-host.example/qr/#login=" + Id)]
	[InlineData("https://other.example/qr/#login=" + Id)]
	[InlineData("mydeskviewer://other/#login=" + Id)]
	[InlineData("https://remote-host.example/qr/#login=" + Id + "x")]
	[InlineData("https://remote-host.example/qr/#id=" + Id)]
	[InlineData(null)]
	public void TryParseRejectsAnyOtherShape(string? link)
	{
		Assert.False(PhoneLoginPayload.TryParse(link, out string id));
		Assert.Equal("", id);
	}

	[Theory]
	[InlineData("short")]
	[InlineData("abcdefghijklmnopqrstuvwxyzABCDEFGHIJ0123+/9")]
	public void CreateLinkThrowsOnABadId(string id)
	{
		Assert.Throws<ArgumentException>(() => PhoneLoginPayload.CreateLink(id));
	}
}
