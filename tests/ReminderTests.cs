/*
 * Checks which panels of the subscription reminder show for a given number of remaining days and
 * nag type. The days are passed as text.
 */
using SimStore.SimStore2020;
using SimStore.SimStore2020.UserInterface;
using Xunit;

namespace SimStore.Tests
{
    public class ReminderTests
    {
        private static SubscriptionReminderViewModel Show(string days, string nagType)
        {
            // Show sets RemainingDays before calling setBackgroundStacksVisibilityOff, so each
            // test reads the flags set for that day count.
            var viewModel = new SubscriptionReminderViewModel(null) { RemainingDays = days };
            viewModel.setBackgroundStacksVisibilityOff(nagType);
            return viewModel;
        }

        [Fact]
        public void OfflineReminderShowsTooLongOnlyInTheLastDays()
        {
            // Five days left switches the offline reminder to its too-long panel in place of the
            // plain offline panel, and the connect panel stays shown. Thirty days keeps the plain
            // panel.
            var lastDays = Show("5", Constants.OFFLINE_NAG);
            Assert.True(lastDays.OfflineTooLongVisibility);
            Assert.False(lastDays.OfflineVisibility);
            Assert.True(lastDays.ConnectVisibility);

            var early = Show("30", Constants.OFFLINE_NAG);
            Assert.False(early.OfflineTooLongVisibility);
            Assert.True(early.OfflineVisibility);
        }

        [Fact]
        public void SubscriptionReminderPanelsFollowTheDaysLeft()
        {
            var countdown = Show("7", Constants.SUBSCRIPTION_NAG);
            Assert.True(countdown.SubscriptionCountdownVisibility);
            Assert.True(countdown.SubscriptionRenewVisibility);
            Assert.False(countdown.SubscriptionLastDaysVisibility);

            // One day left shows the last-days panel with the expires-tomorrow text instead of the
            // countdown.
            var tomorrow = Show("1", Constants.SUBSCRIPTION_NAG);
            Assert.True(tomorrow.SubscriptionLastDaysVisibility);
            Assert.False(tomorrow.SubscriptionCountdownVisibility);
            Assert.Equal(Properties.Resources.License_Expires_Tomorrow, tomorrow.RemainingTxt);

            var later = Show("20", Constants.SUBSCRIPTION_NAG);
            Assert.True(later.SubscriptionVisibility);
            Assert.False(later.SubscriptionCommonVisibility);

            // With an empty nag type, none of the action panels show, even with three days left.
            var none = Show("3", "");
            Assert.False(none.ConnectVisibility || none.OfflineVisibility || none.SubscriptionRenewVisibility);
        }
    }
}
