/*
 * Checks the validation texts of LicenseViewModel. The indexer, given a property name, returns an
 * error message, or an empty string when the value is valid.
 */
using BelneLia.SLM.SLMCommute.Model;
using BelneLia.SLM.SLMCommute.ViewModel;
using Xunit;

namespace BelneLia.SLM.SLMCommute.Tests
{
    public class LicenseViewModelTests
    {
        [Theory]
        [InlineData("abc", "The number of licenses should be integers.")]
        [InlineData("0", "The number of licenses should be greater than 0.")]
        [InlineData("11", "The number of licenses should not be greater than 10")]
        [InlineData("99999999999", "The number of license should be between 1 and 32766")]
        [InlineData("10", "")]
        public void Unit_IsValidatedAgainstMaxUnitAllowed(string unit, string error)
        {
            LicenseViewModel license = new LicenseViewModel(new License("SLM_Long") { UnitReqd = unit, MaxUnitAllowed = "10" });

            Assert.Equal(error, license["Unit"]);
        }

        [Fact]
        public void NameAndBucket_AreValidated()
        {
            LicenseViewModel license = new LicenseViewModel(new License("SLM_Long") { IssuingBucket = "" });
            LicenseViewModel shortName = new LicenseViewModel(new License("SLM") { IssuingBucket = "default" });

            Assert.Equal("Bucket Name needs to be entered.", license["BucketName"]);
            Assert.Equal("", license["Name"]);
            // Name and bucket are checked apart: SLM_Long passes the length rule even though its
            // bucket is empty.
            Assert.Equal("License Name should have more than 5 letters.", shortName["Name"]);
        }
    }
}
