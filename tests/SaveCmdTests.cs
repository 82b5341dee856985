/*
 * Checks how the save command handles its switches. Run swaps Console.Out for a StringWriter
 * around SaveCmd.Save, so the tests can search what it printed for error lines and the help text.
 * The last test calls CmdParameters.SaveParameters directly and inspects the Years config it fills
 * through ref.
 */
using System;
using System.IO;
using BridarioSaveCmd;
using BridaRioServiceCommon.Configs;
using Xunit;

namespace Bridario.Tests
{
    public class SaveCmdTests
    {
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter old = Console.Out;
            // Console.Out is process-wide, so the finally below puts it back even if Save throws;
            // otherwise later output would go on into this writer.
            Console.SetOut(output);
            try { SaveCmd.Save(args); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        [Fact]
        public void WrongParametersAreAllReportedAtOnceWithTheHelp()
        {
            // No server, user or password switches and a year that is not a number: every fault
            // must be listed in one pass. /SDB is given, so its "must be given" line must be
            // absent.
            string text = Run("/Y=abc", "/SDB=x");

            Assert.Contains("Hibás paraméterek!", text);
            Assert.Contains("(/SQLSN)", text);
            Assert.Contains("(/SQLUN)", text);
            Assert.Contains("(/SQLPW)", text);
            Assert.Contains("A mentés éve csak számot tartalmazhat! (/Y)", text);
            Assert.Contains("(/LP)", text);
            Assert.Contains("(/NP)", text);
            Assert.Contains("(/SP)", text);
            Assert.DoesNotContain("(/SDB) meg kell adni", text);
            Assert.Contains("Megadható paraméterek:", text);
        }

        [Fact]
        public void HelpWithoutArguments()
        {
            string text = Run();
            Assert.Contains("Megadható paraméterek:", text);
            Assert.DoesNotContain("Hibás paraméterek!", text);
        }

        [Fact]
        public void GoodParametersFillTheYearsConfig()
        {
            var years = new ConfigAutoBackup.Years();
            // "/SQLPW=ab=cd" checks that the value is split at the first '=' only. "/LP=" gives an
            // empty path, and "/SD=0" gives false. No /SQLUN is passed with /SSPI=1, and parsing
            // still succeeds.
            var result = CmdParameters.SaveParameters(new[] { "/SQLSN=srv", "/SSPI=1", "/SQLPW=ab=cd", "/Y=2023", "/ACDB=1", "/LP=", "/NP=n", "/SP=s", "/SD=0" }, ref years);

            Assert.True(result.succes, result.msg);
            Assert.Equal(2023, years.Year);
            Assert.True(years.AllCompanyDb);
            Assert.False(years.SaveToSubDirectoryByDate);
            Assert.True(years.LogToFile);
            Assert.Equal("", years.LocalPath);
            Assert.Equal("ab=cd", years.bridarioConnection.Password);
        }
    }
}
