using BriteDex.Device;
using Xunit;

namespace BriteDex.Tests
{
    // Jobs 17-21: territory news, FAQ, contact form, subscription tickets, security slides (job 22, tariffs, is in TrafficJobsTests).
    public class InformationJobsTests
    {
        // Menu entries as the screen numbers them: 3 passes, 4 territory, 5 security, 7 FAQ, 8 contacts.
        static Phone Open(int entry)
        {
            // The phone starts with its default culture and settings. Cancel answers the
            // works-calendar prompt before the menu can be used.
            var phone = PhoneStart.Run();
            phone.Do("cancel");
            phone.Do("menu");
            phone.Do("tap " + entry);
            return phone;
        }

        /// <summary>
        /// This fills every contact field but leaves the privacy switch (9) off, so each caller
        /// decides whether to accept before tapping Send (10).
        /// </summary>
        static void Fill(Phone phone, string email)
        {
            phone.Do("type 2 Mario");
            phone.Do("type 3 Rossi");
            phone.Do("type 4 " + email);
            phone.Do("type 5 0123");
            phone.Do("pick 7 2");
            phone.Do("type 8 Too slow at the toll");
        }

        // Asserts that the parts appear on the screen in this order.
        static void InOrder(string screen, params string[] parts)
        {
            // Each search starts at the index where the previous part matched, not after it, so a
            // part equal to the one before matches again. For example, parts "a","a" on "ab" pass
            // because both are found at 0. A missing part makes IndexOf return -1, and the assert
            // then fails with the screen text.
            var at = 0;
            foreach (var part in parts)
                Assert.True((at = screen.IndexOf(part, at)) >= 0, part + " in order in\n" + screen);
        }

        [Fact]
        public void TerritoryShowsFeaturedNewsAndOpensTheirDetail()
        {
            var phone = Open(4);
            var screen = phone.Do("screen");
            // The carousel holds only the featured news (two here), which is why Christmas markets
            // is absent.
            Assert.Contains("Carousel 1 of 2", screen);
            Assert.Contains("Label \"Mountain festival\"", screen);
            Assert.DoesNotContain("Christmas markets", screen);
            Assert.Contains("Dots ●○", screen);
            Assert.Contains("Button \"Nature\"", screen);
            // Swipe 2 1 moves the carousel at item 2 to its second slide, which uses zero-based
            // positions, and the dots follow.
            Assert.Contains("Dots ○●", phone.Do("swipe 2 1") + phone.Do("screen"));
            phone.Do("swipe 2 0");
            // Back on the first slide, tap 3 opens that slide's news detail.
            phone.Do("tap 3");
            screen = phone.Do("screen");
            Assert.Contains("== EventDetailPage", screen);
            Assert.Contains("Label \"14 Jun 2025\"", screen);
            // Blocks in the order the server sends them: paragraph, image, paragraph.
            InOrder(screen, "Image http://127.0.0.1", "img/news1.png", "Label \"Three days of music", "img/news1-photo.png", "Label \"Free entry.\"");
        }

        [Fact]
        public void NewsAreGroupedByCategory()
        {
            var phone = Open(4);
            // Tap 5 opens the list of one category, which holds its own news and not the featured
            // festival.
            phone.Do("tap 5");
            var screen = phone.Do("screen");
            Assert.Contains("== EventsListPage", screen);
            Assert.Contains("The glacier trail", screen);
            Assert.DoesNotContain("Mountain festival", screen);
            phone.Do("tap 2");
            Assert.Contains("A half-day walk", phone.Do("screen"));
        }

        [Fact]
        public void FaqLeadsFromCategoryToQuestionToAnswer()
        {
            var phone = Open(7);
            Assert.Contains("Label \"Tolls\"", phone.Do("screen"));
            phone.Do("tap 2");
            var screen = phone.Do("screen");
            Assert.Contains("== FaqQuestionListPage", screen);
            Assert.Contains("Label \"02\"", screen);
            phone.Do("tap 3");
            screen = phone.Do("screen");
            Assert.Contains("== FaqDetailPage", screen);
            Assert.Contains("Is the return cheaper?", screen);
            Assert.Contains("the return ticket is valid for 7 days.", screen);
        }

        [Fact]
        public void ContactMessageIsSentAndTheServerReplyShown()
        {
            var phone = Open(8);
            Fill(phone, "mario@example.com");
            phone.Do("toggle 9");
            phone.Do("tap 10");
            var screen = phone.Do("screen");
            Assert.Contains("Message sent, thank you.", screen);
            // After a successful send the Send button is no longer shown.
            Assert.DoesNotContain("Button \"Send\"", screen);
        }

        [Fact]
        public void ContactFormIsCheckedBeforeSending()
        {
            var phone = Open(8);
            phone.Do("tap 10");
            Assert.Contains("Please fill in all required fields.", phone.Do("screen"));
            // The e-mail "mario@" passes the required-field check but is only reported after
            // privacy is accepted. The checks therefore run required fields first, then privacy,
            // then e-mail format, then connectivity.
            Fill(phone, "mario@");
            phone.Do("tap 10");
            Assert.Contains("Please accept the privacy policy.", phone.Do("screen"));
            phone.Do("toggle 9");
            phone.Do("tap 10");
            Assert.Contains("Invalid e-mail.", phone.Do("screen"));
            phone.Do("type 4 mario@example.com");
            phone.Do("offline");
            // The not-connected message comes back from the tap itself, and ok dismisses it before
            // going online again.
            Assert.Contains("not connected to the internet", phone.Do("tap 10"));
            phone.Do("ok");
            phone.Do("online");
            phone.Do("tap 10");
            // Leaving the page after a send clears the form and gives the button back.
            phone.Do("menu");
            phone.Do("tap 1");
            phone.Do("menu");
            phone.Do("tap 8");
            var screen = phone.Do("screen");
            Assert.Contains("Button \"Send\"", screen);
            Assert.DoesNotContain("(disabled)", screen);
            Assert.Contains("[2] Entry ()", screen);
        }

        [Fact]
        public void TicketsAreAddedKeptAcrossARestartAndRemoved()
        {
            var phone = Open(3);
            // The empty-list text is expected in Italian on this phone.
            Assert.Contains("Nessun abbonamento in lista", phone.Do("screen"));
            phone.Do("type 2 100200300");
            phone.Do("tap 3");
            phone.Do("type 2 100200301");
            phone.Do("tap 3");
            var screen = phone.Do("screen");
            // The pass added last is listed first, so 100200301 (used up, 0 transits left) comes
            // before 100200300 (valid, 18 left).
            InOrder(screen, "\"100200301\"", "\"Used up\"", "\"Transits left:\"", "\"0\"", "\"10-transit pass\"",
                "\"100200300\"", "\"Valid\"", "\"18\"", "\"20-transit pass\"", "\"Validity:\"", "\"01/01/2025 - 31/12/2030\"");
            phone.Do("quit");

            // A new phone still shows the passes, so the list is kept beyond the earlier Phone
            // instance. This start is not followed by a cancel before the menu.
            phone = new Phone();
            phone.Start();
            phone.Do("menu");
            phone.Do("tap 3");
            Assert.Contains("Label \"100200300\"", phone.Do("screen"));
            // Tap 4 is the remove control of the top card, the 100200301 pass, since that pass is
            // the one gone afterwards.
            Assert.Contains("Remove the pass from the list?", phone.Do("tap 4"));
            phone.Do("ok");
            screen = phone.Do("screen");
            Assert.DoesNotContain("100200301", screen);
            Assert.Contains("Label \"Valid\"", screen);
        }

        [Fact]
        public void TicketNumbersAreChecked()
        {
            var phone = Open(3);
            phone.Do("type 2 abc");
            // The number checks run in this order: non-numeric input, then a number the server
            // does not know, then connectivity, then a pass already in the list.
            Assert.Contains("Invalid number.", phone.Do("tap 3"));
            phone.Do("ok");
            phone.Do("type 2 999");
            Assert.Contains("Pass not found.", phone.Do("tap 3"));
            phone.Do("ok");
            phone.Do("offline");
            phone.Do("type 2 100200302");
            Assert.Contains("not connected to the internet", phone.Do("tap 3"));
            phone.Do("ok");
            phone.Do("online");
            phone.Do("type 2 100200302");
            phone.Do("tap 3");
            phone.Do("type 2 100200302");
            Assert.Contains("Pass already listed.", phone.Do("tap 3"));
            phone.Do("ok");
            var screen = phone.Do("screen");
            Assert.Contains("Label \"Not valid\"", screen);
            // Splitting on "Pass number:" leaves one piece per card after the first, so a single
            // piece means the duplicate was not added.
            Assert.Single(screen.Split("Pass number:").Skip(1));
            // The number entry is cleared even after a refused duplicate.
            Assert.Contains("[2] Entry ()", screen);
        }

        [Fact]
        public void SecuritySlidesEndWithTheVideoOpenedInTheBrowser()
        {
            var phone = Open(5);
            var screen = phone.Do("screen");
            // There are eight slides, shown as one dot each, and the first is active.
            Assert.Contains("Carousel 1 of 8", screen);
            Assert.Contains("Dots ●○○○○○○○", screen);
            // Index 7 is zero-based, so this swipe lands on the last of the eight slides.
            phone.Do("swipe 2 7");
            screen = phone.Do("screen");
            Assert.Contains("Dots ○○○○○○○●", screen);
            Assert.Contains("[3] Image http://127.0.0.1", screen);
            Assert.Contains("opens https://www.youtube.com/embed/BriteDex001", phone.Do("tap 3"));
        }
    }
}
