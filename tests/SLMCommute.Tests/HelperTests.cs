/*
 * Exercises small helpers. It covers DnsHelper's name and address checks that need no lookup,
 * HtmlHelp's error text as registry settings are added one at a time, the trace listener's line
 * format, and the compress and decompress round trip. The HtmlHelp test writes under HKLM and
 * afterwards deletes the tree only if it was not there before.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using BelneLia.SLM.SLMComSecurity;
using BelneLia.SLM.SLMCommute.Log;
using BelneLia.SLM.SLMCommute.ViewModel;
using Microsoft.Win32;
using Xunit;

namespace BelneLia.SLM.SLMCommute.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DnsHelper_NamesAndAddressesWithoutLookup()
        {
            // Here the dotted name is cut to its leading label, server01.
            Assert.Equal("server01", DnsHelper.GetServerMachineName("server01.corp.example"));
            Assert.Equal("10.1.2.3", DnsHelper.GetIPAddress("10.1.2.3"));
            Assert.True(DnsHelper.IsValidIPAddress("10.1.2.3"));
            Assert.False(DnsHelper.IsValidIPAddress("server01"));
        }

        [Theory]
        [InlineData("10.20.30.40", true)]
        [InlineData("172.31.255.255", true)]
        [InlineData("172.32.0.1", false)]
        [InlineData("192.168.1.1", true)]
        public void DnsHelper_IsLocalKnowsThePrivateRanges(string address, bool local)
        {
            Assert.Equal(local, DnsHelper.IsLocal(IPAddress.Parse(address)));
        }

        [Fact]
        public void DnsHelper_IsLocalRejectsNull()
        {
            Assert.Throws<ArgumentNullException>(() => DnsHelper.IsLocal(null));
        }

        [Fact]
        public void HtmlHelp_SaysWhyItCannotOpen()
        {
            bool existed = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BelneLia") != null;
            HtmlHelp.HtmlHelp help = new HtmlHelp.HtmlHelp();
            try
            {
                // Each step adds one more registry setting and checks that OpenHelpTopic still
                // fails. The product key alone and then a version value give the same help-files
                // message. Only once a help folder is set does the message move on to the help
                // libraries.
                Assert.False(help.OpenHelpTopic());
                Assert.Equal("SLM Commute Help files not found on this system.", help.GetHelpError());

                using (RegistryKey setup = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\Setup"))
                    setup.SetValue("ASPENCOMMON", Path.GetTempPath());
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\SLM Commute").Close();
                Assert.False(help.OpenHelpTopic());
                using (RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\SLM Commute"))
                    product.SetValue("ATProductVersion", "12.1");
                Assert.False(help.OpenHelpTopic());
                Assert.Equal("SLM Commute Help files not found on this system.", help.GetHelpError());
                // The value name differs between 64-bit and 32-bit processes.
                using (RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\SLM Commute"))
                    product.SetValue(Environment.Is64BitProcess ? "HtmlHelp12FolderLocation64" : "HtmlHelp12FolderLocation", Path.GetTempPath());
                Assert.False(help.OpenHelpTopic());
                Assert.Equal("BelneLia Help libraries not found on this system.", help.GetHelpError());
            }
            finally
            {
                if (!existed)
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\BelneLia", false);
            }
        }

        [Fact]
        public void SLMTraceListener_WritesTimeMessageAndCaller()
        {
            StringWriter writer = new StringWriter();

            new SLMTraceListener(writer).WriteLine("hello");

            // The expected line has a time text, a number, the message, then Function: and the
            // fully qualified calling method. The next assert checks that this method is the test
            // itself.
            Match line = Regex.Match(writer.ToString(), @"^(.+) (\d+) hello: Function: (\S+) \r?\n$");
            Assert.True(line.Success, writer.ToString());
            Assert.Equal(typeof(HelperTests).FullName + "." + nameof(SLMTraceListener_WritesTimeMessageAndCaller), line.Groups[3].Value);
        }

        [Fact]
        public void Utility_DecompressReversesCompress()
        {
            // The sample holds a backslash and a non-ASCII letter, so the UTF-8 step is tested in
            // both directions.
            Assert.Equal("DOMAIN\\user é", Utility.DecompressString(Utility.CompressString("DOMAIN\\user é")));
        }
    }
}
