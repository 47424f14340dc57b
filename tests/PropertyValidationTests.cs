/*
 * Tests PropertyValidation. IsValid is read from the criterion lambda each time it is checked, so
 * it follows a captured variable. When and Show each accept only one call.
 */
using System;
using ALTALIX.Diver.GateSConfigurator.ViewModels;
using Xunit;

namespace ALTALIX.Diver.GateSConfigurator.Tests
{
    public class PropertyValidationTests
    {
        [Fact]
        public void ReportsAnErrorOnlyWhileItsCriterionHolds()
        {
            bool criterion = false;
            var validation = new PropertyValidation("Port").When(() => criterion).Show("Cannot be 0");

            // The criterion starts false, so no error is reported. Flipping the captured variable
            // alone changes IsValid on the next read.
            Assert.True(validation.IsValid);
            criterion = true;
            Assert.False(validation.IsValid);
            Assert.Equal("Cannot be 0", validation.ErrorMessage);
            criterion = false;
            Assert.True(validation.IsValid);
        }

        [Fact]
        public void CriterionAndMessageCanEachBeSetOnce()
        {
            var validation = new PropertyValidation("Port").When(() => true).Show("Cannot be 0");

            // A second call throws even with a different criterion or message.
            Assert.Throws<InvalidOperationException>(() => validation.When(() => false));
            Assert.Throws<InvalidOperationException>(() => validation.Show("Other"));
        }
    }
}
