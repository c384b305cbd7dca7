/*
 * Checks the connector's XML API end to end through Pipeline, and checks UrlParameterRoute's
 * matching rules on their own. Api and Get send a path and query through the MVC handler. The
 * tests then read the answer in the kwe result namespace and, through Codes, the general result
 * code joined with the booking namespace's code. The route test builds request contexts directly
 * and never runs a controller.
 */
using System.IO;
using System.Web;
using System.Web.Routing;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Helpers;
using Xunit;
using static ExchangeCloudConnector.Tests.Pipeline;

namespace ExchangeCloudConnector.Tests
{
    public class ApiTests
    {
        [Fact]
        public void AboutConnectorAnswersTheConnectorsNameAndVersion()
        {
            var result = Api("command=about_connector");

            // The root of the answer is result in the kwe namespace, and code 0 means success.
            Assert.Equal(Kwe + "result", result.Name);
            Assert.Equal("0", Codes(result));
            // Date and time are plain digit strings of eight and six digits, with no separators.
            Assert.Matches("^[0-9]{8}$", result.Element(Kwe + "date").Value);
            Assert.Matches("^[0-9]{6}$", result.Element(Kwe + "time").Value);
            var connector = result.Element(Kwe + "connector");
            Assert.Equal(AboutResult.NAME, connector.Element(Kwe + "name").Value);
            // The short name is the version placed into SHORT_NAME_FORMAT.
            Assert.Equal(string.Format(AboutResult.SHORT_NAME_FORMAT, AboutResult.VERSION), connector.Element(Kwe + "short").Value);
            Assert.Equal(AboutResult.VERSION, connector.Element(Kwe + "version").Value);
        }

        [Theory]
        [InlineData("api", "command=no_such_command")]
        [InlineData("api", "")]
        [InlineData("Error/NotFound", "")]
        public void AnUnknownCommandAnswersCommandNotFound(string path, string query)
        {
            // Covers an unknown command, no command at all, and the error controller's NotFound
            // path. Each answers 2/100 with the same description.
            var result = System.Xml.Linq.XElement.Parse(Get(path, query));

            Assert.Equal("2/100", Codes(result));
            Assert.Equal("Command Not Found", result.Element(Kwe + "debug").Element(Kwe + "description").Value);
        }

        [Fact]
        public void UrlParameterRouteMatchesTheWholePathAndTheCommandParameter()
        {
            // Defaults give the matched route data its action. The fallback route uses * to accept
            // any command value.
            var route = new UrlParameterRoute("api", "command", "get_bookings") { Defaults = new RouteValueDictionary(new { action = "Bookings" }) };
            var fallback = new UrlParameterRoute("api", "command", "*");

            Assert.Equal("Bookings", route.GetRouteData(Request("api", "command=get_bookings")).Values["action"]);
            Assert.Null(route.GetRouteData(Request("api", "command=add_booking")));
            // Path matching is exact: different case or an extra segment gives no match, even with
            // the right command.
            Assert.Null(route.GetRouteData(Request("API", "command=get_bookings")));
            Assert.Null(route.GetRouteData(Request("api/get_bookings", "command=get_bookings")));
            // The wildcard accepts a request with no command parameter, but the path must still be
            // api.
            Assert.NotNull(fallback.GetRouteData(Request("api", "")));
            Assert.Null(fallback.GetRouteData(Request("", "")));
        }

        private static HttpContextBase Request(string path, string query)
        {
            // Output goes to TextWriter.Null, since only route matching is checked.
            return new HttpContextWrapper(Context(path, query, TextWriter.Null));
        }
    }
}
