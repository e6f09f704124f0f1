/*
 * Tests the host answer parser, the mapping of answer codes to results, and the unsigned quantity
 * validator. Of these, only the validator needs a running Device, because its failure message is
 * read from the log.
 */
using Xunit;

namespace SIS.Tests
{
    /// <summary>
    /// The rules the jobs rest on: reading the host's answer and checking quantities.
    /// </summary>
    public class RuleTests
    {
        private static Response Parsed(string text)
        {
            // '#' starts an item and '\r' ends it.
            Response response = new Response('#', '\r');
            response.ParseString(text);
            return response;
        }

        [Fact]
        public void ResponseKeepsItemsBetweenStartAndStop()
        {
            // Text before the first '#' and "more" are outside any item. "##\r" yields the item
            // "#", and "#unfinished" has no '\r' and is dropped, which leaves two items.
            Response response = Parsed("noise#1\rmore##\r#unfinished");
            Assert.Equal(2, response.Count);
            Assert.Equal("1", response.Responses(0));
            Assert.Equal("#", response.Responses(1));
            Assert.False(response.Contains("unfinished"));
        }

        [Fact]
        public void AnalyzeResponse()
        {
            string message = "";
            Assert.Equal(Utils.AnalysisResult.OK, Utils.AnalyzeResponse(Utils.Function.PO, Parsed("##\r"), ref message));
            string[] messages = { Properties.Resources.strToolAlreadyCheckedOut, Properties.Resources.strToolAlreadyCheckedIn,
                Properties.Resources.strTechnicianDoesNotExist, Properties.Resources.strToolDoesNotExist };
            // Under TOOL, codes 1 to 4 each give OKWithMessage with the message at the same
            // position, while code 1 under INVENTORY gives Error.
            for (int code = 1; code <= 4; code++)
            {
                Assert.Equal(Utils.AnalysisResult.OKWithMessage, Utils.AnalyzeResponse(Utils.Function.TOOL, Parsed("#" + code + "\r"), ref message));
                Assert.Equal(messages[code - 1], message);
            }
            Assert.Equal(Utils.AnalysisResult.Error, Utils.AnalyzeResponse(Utils.Function.INVENTORY, Parsed("#1\r"), ref message));
        }

        [Fact]
        public void UnsignedDecimalValidator()
        {
            using (Device device = Device.Start())
            {
                // The limit is 9999999, so "10000000" fails by one; an empty string passes, and a
                // failure shows the given message as an error box in the log.
                UnsignedDecimalValidator validator = new UnsignedDecimalValidator(9999999, "bad quantity");
                Assert.True(validator.Validate(""));
                Assert.True(validator.Validate("12.5"));
                Assert.False(validator.Validate("-1"));
                Assert.False(validator.Validate("1.2.3"));
                Assert.False(validator.Validate("10000000"));
                Assert.Contains("MsgBox " + Properties.Resources.strError + ": bad quantity", device.Log);
            }
        }
    }
}
