/*
 * Lists the app's menu entries as MenuItemType and maps each one to a dark color through a single
 * switch. Every calculator entry and Settings get their own color. The entries with no case,
 * RateThis, ShareThis and Feedback, fall back to the default set before the switch. The method is
 * static and keeps no state, so each call only reads its argument.
 */
using Xamarin.Forms;
namespace AgeCalculatorPro.Models
{
    public enum MenuItemType
    {
        AgeCalculator,
        DateCalculator,
        AddSubtractDateCalculator,
        WorkingDaysCalculator,
        WeekdayCalculator,
        DaysCountdown,
        LeapYearCalculator,
        TimeCalculator,
        WeekNumberCalculator,
        Settings,
        RateThis,
        ShareThis,
        Feedback,
        /// <summary>
        /// Declared last, so it takes the highest implicit value; inserting a member above it
        /// shifts the numbers of all later members.
        /// </summary>
        DatesByWeekNumber
    }
    public class ColorService
    {
        public static Color GetDarkColor(MenuItemType menuItem)
        {
            // Returned unchanged for RateThis, ShareThis and Feedback, which have no case below.
            Color selected = Color.FromHex("#008080");

            switch (menuItem)
            {
                case MenuItemType.AddSubtractDateCalculator:
                    selected = Color.FromHex("#402563");
                    break;
                case MenuItemType.AgeCalculator:
                    selected = Color.FromHex("#46606a");
                    break;
                case MenuItemType.DateCalculator:
                    selected = Color.FromHex("#005446");
                    break;
                case MenuItemType.DaysCountdown:
                    selected = Color.FromHex("#00651a");
                    break;
                case MenuItemType.LeapYearCalculator:
                    selected = Color.FromHex("#56385C");
                    break;
                case MenuItemType.Settings:
                    selected = Color.FromHex("#008171");
                    break;
                case MenuItemType.WeekdayCalculator:
                    selected = Color.FromHex("#424242");
                    break;
                case MenuItemType.WeekNumberCalculator:
                    selected = Color.FromHex("#000063");
                    break;
                case MenuItemType.DatesByWeekNumber:
                    selected = Color.FromHex("#546E7A");
                    break;
                case MenuItemType.WorkingDaysCalculator:
                    selected = Color.FromHex("#00527d");
                    break;
                case MenuItemType.TimeCalculator:
                    selected = Color.FromHex("#79003f");
                    break;
            }

            return selected;
        }
    }
}
