using Xunit;
using ZALRELIN.Common;

namespace DataEraser.Tests
{
	// Part 003: the phone number comparison that finds a contact by number (contacts.cs).
	public class PhoneNumberUtilsTests
	{
		[Fact]
		public void NumbersMatchOnTheirLastSevenDigits()
		{
			Assert.True(PhoneNumberUtils.compare("+49 170 111-1111", "01701111111", false));
			Assert.True(PhoneNumberUtils.compare("(030) 333 3333", "+49303333333", false));
			Assert.False(PhoneNumberUtils.compare("+49 170 111-1111", "+49 170 111-1112", false));
			Assert.True(PhoneNumberUtils.compare("112", "1-1-2", false));
			Assert.False(PhoneNumberUtils.compare("0112", "112", false));
			Assert.False(PhoneNumberUtils.compare("+49 170 111-1111", "01701111111", true));
			Assert.True(PhoneNumberUtils.compare("+49 170 111-1111", "+4917011 11111", true));
			Assert.False(PhoneNumberUtils.compare("anna@example.org", "bob@example.org", false));
			Assert.False(PhoneNumberUtils.compare(null, "112", false));
		}
	}
}
