/*
 * Drives the whitelist site over HTTP as users do, through the shared Site fixture, which runs the
 * server and offers direct SQL checks through Scalar. Each Browser keeps its own cookies, so each
 * one is a separate session. tb=0 works on the pCloud* tables and tb=1 on the pWS* tables. The
 * fixture and its database live for the whole class, so rows saved by one test stay for the next.
 * Tests that change connection settings use node 2, which other tests don't read.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace WaCloudWhitelist.Tests
{
    /// <summary>The site's jobs as a user does them, over HTTP from the sign-in.</summary>
    public class SiteTests : IClassFixture<Site>
    {
        /// <summary>
        /// Each row follows SaveWhitelist's field order: name, table, type, device, port, device
        /// name, port number, scan type. Acc and Calc have an empty device name because they are
        /// built-in tags.
        /// </summary>
        private static readonly string[] Acc = { "ACC_01", "1", "0", "0", "0", "", "0", "Normal" };
        private static readonly string[] Calc = { "CALC_A", "1", "1", "0", "0", "", "0", "Normal" };
        private static readonly string[] Ai01 = { "AI_01", "1", "6", "1", "1", "DEV1", "1", "Normal" };
        private static readonly string[] Di01 = { "DI_01", "2", "7", "1", "1", "DEV1", "1", "Event" };
        private static readonly string[] Ai02 = { "AI_02", "1", "6", "3", "2", "DEV3", "2", "Both" };

        private readonly Site _site;

        public SiteTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void SignInOpensTheNodeEditorAndAWrongPasswordDoesNot()
        {
            var user = new Browser();
            var editor = user.SignIn(0);
            Assert.Equal(HttpStatusCode.OK, user.Last.StatusCode);
            Assert.Contains("Project Proj1 (1), node Node1 (1)", editor);
            Assert.Contains("name=\"CLOUD_PASSWORD_ENCRYPT\" value=\"cloudpw\"", editor);
            Assert.Contains("\"ComportID\":2,\"InterfaceName\":\"TCPIP\"", editor);

            var stranger = new Browser();
            stranger.SignIn(0, "wrong");
            // With the wrong password the site answers 302 and redirects to the sign-in page. The
            // session stays unsigned, so listing tags afterwards returns nothing.
            Assert.Equal(HttpStatusCode.Found, stranger.Last.StatusCode);
            Assert.EndsWith("/broadweb/user/signinonly.asp", stranger.Last.Headers.Location.ToString());
            Assert.Empty(stranger.Tags(0, "AccureType"));
        }

        [Fact]
        public void WithoutATableTypeTheEditorShowsTheCloudConnection()
        {
            // The URL has no tb parameter, which brings up the cloud connection page.
            var editor = new Browser().Post("index.aspx?pname=Proj1&pid=1&nid=1", "username", "admin", "password", "0123456789ABCDEF");
            Assert.Contains("<title>Cloud whitelist", editor);
            Assert.Contains("name=\"CLOUD_PASSWORD_ENCRYPT\" value=\"cloudpw\"", editor);
        }

        [Fact]
        public void TagsOfACategoryOrADeviceAreListed()
        {
            var user = new Browser();
            user.SignIn(0);
            Assert.Equal(new[] { "ACC_01" }, user.Tags(0, "AccureType"));
            Assert.Equal(new[] { "CALC_A", "CALC_D" }, user.Tags(0, "CalcType"));
            Assert.Equal(new[] { "CONST_1" }, user.Tags(0, "ConType"));
            Assert.Equal(new[] { "SYS_1" }, user.Tags(0, "SysType"));
            // The block's member comes after the device's own tags.
            Assert.Equal(new[] { "AIX01", "AI_01", "DI_01", "BLK1:PV" },
                user.Tags(0, "DeviceType", "&comportid=1&deviceid=1&devicename=DEV1&comportNbr=1"));
        }

        [Fact]
        public void ADeviceTagWhitelistedBeforeDeviceNamesWereKeptIsListed()
        {
            var user = new Browser();
            user.SignIn(1);
            // Scalar is used here only for its insert. The row is taken to be one saved before
            // device names were kept, and the device listing must still include AIX01.
            _site.Scalar("insert into pWSCloudWhitelist values (1, 'AIX01', 1, 0.5, 1, 1, '6', 1, 1, 0, 0, null, 0)");
            Assert.Contains("AIX01", user.Tags(1, "DeviceType", "&comportid=1&deviceid=1&devicename=DEV1&comportNbr=1"));
        }

        [Fact]
        public void DevicesOfAComportAreListed()
        {
            var user = new Browser();
            user.SignIn(0);
            var devices = user.Post("TagInfo.aspx?pid=1&nid=1&tbtype=0&page=1&devicename=", "tagType", "Device_1");
            // Devices are read from the data-devicename attributes, in page order.
            Assert.Equal(new[] { "DEV1", "DEV2" }, Regex.Matches(devices, "data-devicename=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("2 devices", devices);
        }

        [Fact]
        public void SearchMatchesTheUnderscoreItself()
        {
            var user = new Browser();
            user.SignIn(0);
            // AIX01 would match "I_0" if '_' were a wildcard. Its absence shows the search treats
            // the underscore literally.
            Assert.Equal(new[] { "AI_01", "AI_02", "DI_01" }, user.Tags(0, "SearchType", "", "searchName", "I_0").OrderBy(n => n));
        }

        [Fact]
        public void SearchPagesFollowEachOther()
        {
            var user = new Browser();
            user.SignIn(0);
            // There are 505 N_ tags. Tags adds "&page=1" when no page is given, so page 1 holds
            // 500 tags and page 2 the last five, N_500 to N_504.
            Assert.Equal(500, user.Tags(0, "SearchType", "", "searchName", "N_").Length);
            var second = user.Tags(0, "SearchType", "&page=2", "searchName", "N_");
            Assert.Equal(new[] { "N_500", "N_501", "N_502", "N_503", "N_504" }, second.OrderBy(n => n));
        }

        [Fact]
        public void SavingTheWhitelistReplacesTheNodesRows()
        {
            var user = new Browser();
            user.SignIn(0);
            // A built-in tag (no device name) before a device tag.
            Assert.Contains("sent to the cloud: ACC_01,AI_01; not sent: CALC_A", user.SaveWhitelist(0, new[] { Acc, Ai01 }, new[] { Calc }));
            Assert.Equal(new[] { "ACC_01", "AI_01" }, user.Tags(0, "SettedType"));

            // Moving AI_01 to the not-sent side takes it off the listing. Its pCloudWhitelist row
            // stays, as exactly one row, neither deleted nor duplicated.
            user.SaveWhitelist(0, new[] { Acc }, new[] { Ai01 });
            Assert.Equal(new[] { "ACC_01" }, user.Tags(0, "SettedType"));
            Assert.Equal(1, _site.Scalar("select count(*) from pCloudWhitelist where TagName = 'AI_01'"));
            // The pCloud* and pWS* whitelists are separate tables.
            Assert.DoesNotContain("ACC_01", user.Tags(1, "SettedType"));
        }

        [Fact]
        public void ATagWithoutAScanTypeLeavesTheNextTagItsOwn()
        {
            var user = new Browser();
            user.SignIn(1);
            // DI_01 keeps its first seven fields and gets an empty scan type. DI_01 must store 0,
            // and AI_02 must still store 2 for its "Both" instead of taking a shifted value.
            var noScanType = Di01.Take(7).Concat(new[] { "" }).ToArray();
            user.SaveWhitelist(1, new[] { noScanType, Ai02 }, new string[0][]);
            Assert.Equal(0, _site.Scalar("select ScanType from pWSCloudWhitelist where TagName = 'DI_01'"));
            Assert.Equal(2, _site.Scalar("select ScanType from pWSCloudWhitelist where TagName = 'AI_02'"));
        }

        [Fact]
        public void TheCloudConnectionIsSavedWithThePasswordEncrypted()
        {
            // Node 2, whose settings no other test reads.
            var user = new Browser();
            user.SignIn(0, nid: 2);
            user.Post("ActionWhitelist.aspx?pid=1&nid=2&tbtype=0&dataType=connection",
                "CLOUD_BROKER_IP", "127.0.0.1", "CLOUD_BROKER_PORT", "8883", "CLOUD_PASSWORD_ENCRYPT", "s3cret");
            var editor = user.SignIn(0, nid: 2);
            Assert.Contains("name=\"CLOUD_BROKER_PORT\" value=\"8883\"", editor);
            Assert.Contains("name=\"CLOUD_PASSWORD_ENCRYPT\" value=\"s3cret\"", editor);
            // The editor shows the password as it was typed, but no pSystem value contains it as
            // plain text.
            Assert.Equal(0, _site.Scalar("select count(*) from pSystem where \"Value\" like '%s3cret%'"));

            user.SignIn(1, nid: 2);
            // The tb=1 connection form saves its own field, here the primary SCADA id.
            user.Post("ActionWhitelist.aspx?pid=1&nid=2&tbtype=1&dataType=connection", "WPCLOUD_PRIMARY_SCADA_ID", "scada-2");
            Assert.Contains("name=\"WPCLOUD_PRIMARY_SCADA_ID\" value=\"scada-2\"", user.SignIn(1, nid: 2));
        }

        [Fact]
        public void EventGroupsAreCreatedEditedListedAndDeleted()
        {
            var user = new Browser();
            user.SignIn(1);
            user.SaveWhitelist(1, new[] { Di01, Ai02 }, new string[0][]);
            const string list = "EventGroup.aspx?pid=1&nid=1&tb=1", form = "EventGroupForm.aspx?pid=1&nid=1&tb=1";
            var fields = new[] { "TriggerTags", "DI_01", "SendTags", "AI_02", "Description", "pump events", "EventType", "dbandOr", "FormSubmit", "Save" };

            // PostBack resends the form's hidden fields so the server accepts the post. A
            // successful save answers 302 to the event group list.
            user.PostBack(form, new[] { "EventName", "Ev1" }.Concat(fields).ToArray());
            Assert.Equal(HttpStatusCode.Found, user.Last.StatusCode);
            Assert.StartsWith("/EventGroup.aspx?", user.Last.Headers.Location.ToString());
            // The event id comes from the list row that shows the name, description and event type
            // just saved.
            var eventId = Regex.Match(user.Get(list), "<td>(\\d+)</td><td>Ev1</td><td>pump events</td><td>dbandOr</td>").Groups[1].Value;
            Assert.NotEmpty(eventId);

            // Saving the same name again returns the duplicate-name message, and the list still
            // shows one Ev1.
            Assert.Contains("This name is used by another event group.", user.PostBack(form, new[] { "EventName", "Ev1" }.Concat(fields).ToArray()));
            Assert.Single(Regex.Matches(user.Get(list), "<td>Ev1</td>"));

            // Adding eid opens the existing event for editing instead of creating a new one.
            var edit = form + "&eid=" + eventId;
            Assert.Contains("value=\"Ev1\"", user.Get(edit));
            user.PostBack(edit, new[] { "EventName", "Ev2" }.Concat(fields).ToArray());
            Assert.Contains("<td>" + eventId + "</td><td>Ev2</td>", user.Get(list));

            // Delete is a JSON post that carries the event id.
            user.PostJson("EventGroup.aspx/Delete", "{\"eventId\":" + eventId + "}");
            Assert.Equal(HttpStatusCode.OK, user.Last.StatusCode);
            Assert.DoesNotContain("<td>Ev2</td>", user.Get(list));
        }

        [Fact]
        public void AnEventIsDeletedOnlyBySignedInUsersFromTheListTheyOpened()
        {
            var user = new Browser();
            user.SignIn(1);
            user.SaveWhitelist(1, new[] { Di01, Ai02 }, new string[0][]);
            const string list = "EventGroup.aspx?pid=1&nid=1&tb=1";
            user.PostBack("EventGroupForm.aspx?pid=1&nid=1&tb=1", "EventName", "Ev4", "TriggerTags", "DI_01", "SendTags", "AI_02",
                "Description", "", "EventType", "dbandOr", "FormSubmit", "Save");
            var delete = "{\"eventId\":" + Regex.Match(user.Get(list), "<td>(\\d+)</td><td>Ev4</td>").Groups[1].Value + "}";

            // A browser that never signed in sends the same delete, and the event must remain.
            new Browser().PostJson("EventGroup.aspx/Delete", delete);
            Assert.Contains("<td>Ev4</td>", user.Get(list));

            // Another user opens the list of node 2 after this user opened node 1's.
            var other = new Browser();
            other.SignIn(1, nid: 2);
            other.Get("EventGroup.aspx?pid=1&nid=2&tb=1");
            user.PostJson("EventGroup.aspx/Delete", delete);
            // The delete succeeds even though another session opened node 2's list in between, so
            // each user's opened list is kept apart.
            Assert.DoesNotContain("<td>Ev4</td>", user.Get(list));
        }

        [Fact]
        public void AnEventLosesTheTagsThatAreNoLongerSent()
        {
            var user = new Browser();
            user.SignIn(1);
            user.SaveWhitelist(1, new[] { Di01, Ai02 }, new string[0][]);
            user.PostBack("EventGroupForm.aspx?pid=1&nid=1&tb=1", "EventName", "Ev3", "TriggerTags", "DI_01", "SendTags", "AI_02",
                "Description", "", "EventType", "dbandAnd", "FormSubmit", "Save");
            Assert.Contains("<td>Ev3</td>", user.Get("EventGroup.aspx?pid=1&nid=1&tb=1"));

            // DI_01 moves to the not-sent side. The count covers the whole trigger-tag table, and
            // the event that lost its trigger tag is gone from the list.
            user.SaveWhitelist(1, new[] { Ai02 }, new[] { Di01 });
            Assert.Equal(0, _site.Scalar("select count(*) from pWSWhitelistEventTriggerTags"));
            Assert.DoesNotContain("<td>Ev3</td>", user.Get("EventGroup.aspx?pid=1&nid=1&tb=1"));
        }
    }
}
