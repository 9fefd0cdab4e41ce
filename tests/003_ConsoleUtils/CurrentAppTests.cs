/*
 * Checks CurrentApp's licence, listing, receipt and purchase calls against the console that
 * ConsoleDevice drives, where the store answers as an active trial that has not been bought. There
 * is no constructor here, so each test calls CurrentApp.Create itself and calls Destroy to stop
 * its announcements. The shared collection keeps these tests from running alongside the other
 * console tests.
 */
using System;
using ConsoleUtils;
using UnityAOT;
using Xunit;

namespace Tests.ConsoleUtilsPart
{
    [Collection("ConsoleUtils console")]
    public class CurrentAppTests
    {
        [Fact]
        public void StoreAnswersAsAnUnpaidTrial()
        {
            CurrentApp.Create();
            LicenseInformation licence = CurrentApp.LicenseInformation;
            Assert.True(licence.IsActive && licence.IsTrial);
            Assert.True(licence.ExpirationDate > DateTime.UtcNow);
            Assert.False(string.IsNullOrEmpty(licence.CurrentLicenseUserXuid));
            Assert.NotEqual(Guid.Empty, CurrentApp.AppId);
            Assert.Contains(CurrentApp.AppId.ToString(), CurrentApp.LinkUri.AbsoluteUri);

            GetObjectAsyncOp<ListingInformation> listing = CurrentApp.LoadListingInformationAsync();
            Assert.True(listing.Success);
            Assert.False(string.IsNullOrEmpty(listing.Value.Name));
            Assert.NotEmpty(listing.Value.ProductIds);
            string product = listing.Value.ProductIds[0];

            // With a null callback the ops are still complete when returned. The app receipt names
            // the app id and the trial, while the receipt for the listed product fails.
            GetStringAsyncOp receipt = CurrentApp.GetAppReceiptAsync(null);
            Assert.True(receipt.Success);
            Assert.Contains(CurrentApp.AppId.ToString(), receipt.Value);
            Assert.Contains("Trial", receipt.Value);
            Assert.False(CurrentApp.GetProductReceiptAsync(product, null).Success);

            int answers = 0;
            GetStringAsyncOp.GetStringAsyncCallback answered = op => answers++;
            // Both purchase requests call the shared callback and complete before returning,
            // without success and without changing the trial licence.
            GetStringAsyncOp app = CurrentApp.RequestAppPurchaseAsync(true, answered);
            GetStringAsyncOp item = CurrentApp.RequestProductPurchaseAsync(product, true, answered);
            Assert.Equal(2, answers);
            Assert.True(app.IsComplete && item.IsComplete);
            Assert.False(app.Success || item.Success);
            Assert.Null(app.Value);
            Assert.True(CurrentApp.LicenseInformation.IsTrial);
            CurrentApp.Destroy();
        }

        [Fact]
        public void LicenceChangeIsAnnouncedUntilDestroy()
        {
            int changes = 0;
            CurrentApp.OnLicenseChangedDelegate onChange = () => changes++;
            CurrentApp.OnLicenseChanged += onChange;
            CurrentApp.Create();
            // SetLicense(1, 0) makes the licence active and not a trial; the change handler runs
            // once, before SetLicense returns.
            ConsoleDevice.SetLicense(1, 0);
            Assert.Equal(1, changes);
            Assert.False(CurrentApp.LicenseInformation.IsTrial);
            // After Destroy no change is announced, yet LicenseInformation still reads the new
            // trial state from the console.
            CurrentApp.Destroy();
            ConsoleDevice.SetLicense(1, 1);
            CurrentApp.OnLicenseChanged -= onChange;
            Assert.Equal(1, changes);
            Assert.True(CurrentApp.LicenseInformation.IsTrial);
        }
    }
}
