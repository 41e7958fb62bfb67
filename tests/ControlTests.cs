/*
 * Drives the admin console's TargetControl and ScheduleControl through their named child controls,
 * the way a user clicks them, against the test domain's directory. Find looks a child up by name
 * anywhere below a control, and Listed checks a target-type radio button and then reads what the
 * name combo box offers, so every list check follows a click. The schedule tests compare the
 * Schedule a control returns with what was set or passed to Initialize, and check that some
 * schedule types uncheck and disable the options they exclude.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ElreVan.Policy;
using ElreVan.Policy.Server;
using Xunit;

namespace ElreVan.Tests
{
    /// <summary>
    /// The admin console's controls, driven through their own child controls as a user clicks
    /// them.
    /// </summary>
    public class ControlTests : IDisposable
    {
        private readonly TestDomain domain = new TestDomain();

        public void Dispose()
        {
            domain.Dispose();
        }

        private static T Find<T>(Control control, string name) where T : Control
        {
            // Searches all descendants and takes the first match; a name that isn't there leaves
            // an empty array, and [0] throws IndexOutOfRangeException, failing the test.
            return (T)control.Controls.Find(name, true)[0];
        }

        private static string[] Listed(TargetControl control, string typeButton)
        {
            // The combo box items are read only after the button is checked, since the list is
            // expected to follow the chosen type.
            Find<RadioButton>(control, typeButton).Checked = true;
            return Find<ComboBox>(control, "comboBoxTargetName").Items.Cast<string>().ToArray();
        }

        [Fact]
        public void TargetControl_lists_the_objects_of_the_chosen_type_within_the_scope_of_management()
        {
            TargetControl control = new TargetControl();
            // With no scope set, the whole domain is listed: one domain, one user, two computers.
            Assert.Equal(new[] { "DC=evtest,DC=local" }, Listed(control, "rbDomain"));
            Assert.Equal(new[] { "CN=Alice,OU=rnd,DC=evtest,DC=local" }, Listed(control, "rbUser"));
            Assert.Equal(2, Listed(control, "rbComputer").Length);

            // An OU passed as the second argument narrows the lists to that OU's subtree, so only
            // PC1 remains among the computers.
            control.Initialize(null, new Target(ConfigurationType.Computer, TargetType.OU, "OU=rnd,DC=evtest,DC=local"));
            Assert.Equal(new[] { "OU=rnd,DC=evtest,DC=local" }, Listed(control, "rbOU"));
            Assert.Equal(new[] { "CN=PC1,OU=rnd,DC=evtest,DC=local" }, Listed(control, "rbComputer"));

            // With Domain Controllers as scope, the Developers group from OU rnd is still expected
            // to be listed.
            control.Initialize(null, new Target(ConfigurationType.Computer, TargetType.OU, "OU=Domain Controllers,DC=evtest,DC=local"));
            Assert.Equal(new[] { "CN=Developers,OU=rnd,DC=evtest,DC=local" }, Listed(control, "rbGroup"));
        }

        [Fact]
        public void TargetControl_returns_the_chosen_target_and_a_computer_or_user_target_sets_the_package_type()
        {
            TargetControl control = new TargetControl();
            Listed(control, "rbGroup");
            Find<RadioButton>(control, "rbptUser").Checked = true;
            // Text typed into the combo box, not one of its items, is still taken as the chosen
            // DN.
            Find<ComboBox>(control, "comboBoxTargetName").Text = "CN=Typed,DC=evtest,DC=local";
            Target target = control.PackageTarget;
            Assert.Equal(new object[] { ConfigurationType.User, TargetType.Group, "CN=Typed,DC=evtest,DC=local" },
                new object[] { target.ConfType, target.Type, target.DN });

            // A Computer or User target forces the package type to match and disables the other
            // package-type button.
            Listed(control, "rbComputer");
            Assert.Equal(ConfigurationType.Computer, control.PackageTarget.ConfType);
            Assert.False(Find<RadioButton>(control, "rbptUser").Enabled);

            Listed(control, "rbUser");
            Assert.Equal(ConfigurationType.User, control.PackageTarget.ConfType);
            Assert.False(Find<RadioButton>(control, "rbptComputer").Enabled);
        }

        [Fact]
        public void TargetControl_Initialize_shows_an_existing_target()
        {
            TargetControl control = new TargetControl();
            // Here the target goes in the first argument, as the one to show, with no scope.
            control.Initialize(new Target(ConfigurationType.User, TargetType.OU, "OU=rnd,DC=evtest,DC=local"), null);
            Target shown = control.PackageTarget;
            Assert.Equal(new object[] { ConfigurationType.User, TargetType.OU, "OU=rnd,DC=evtest,DC=local" },
                new object[] { shown.ConfType, shown.Type, shown.DN });
        }

        [Fact]
        public void ScheduleControl_returns_the_schedule_as_chosen_and_Initialize_shows_an_existing_one()
        {
            ScheduleControl control = new ScheduleControl();
            Find<RadioButton>(control, "rbRunUntilSuccess").Checked = true;
            Find<CheckBox>(control, "cbStartupOrLogon").Checked = false;
            Find<CheckBox>(control, "cbRunEvenIfNetworkNotReachable").Checked = true;
            // The pickers give date and time of day separately; the schedule's Time is expected to
            // join dtDate's date with dtTime's time, ignoring the other parts of each.
            Find<DateTimePicker>(control, "dtDate").Value = new DateTime(2026, 5, 6);
            Find<DateTimePicker>(control, "dtTime").Value = new DateTime(2000, 1, 1, 7, 8, 9);
            Schedule chosen = control.MySchedule;
            Assert.Equal(new object[] { ScheduleType.RunUntilSuccess, false, true, new DateTime(2026, 5, 6, 7, 8, 9) },
                new object[] { chosen.MyScheduleType, chosen.StartupOrLogon, chosen.RunEvenIfNetworkNotReachable, chosen.Time });

            Schedule existing = TestDomain.NewSchedule(ScheduleType.RunOnlyIfNetworkNotReachable, false, true);
            existing.IsTimeSelected = true;
            existing.Time = new DateTime(2027, 1, 2, 3, 4, 5);
            ScheduleControl shown = new ScheduleControl();
            shown.Initialize(existing);
            // Round trip: the XML of the schedule passed to Initialize must equal that of the
            // schedule read back from the control.
            string before = existing.GetXmlElement(new XmlDocument()).OuterXml;
            Assert.Equal(before, shown.MySchedule.GetXmlElement(new XmlDocument()).OuterXml);
        }

        [Theory]
        [InlineData("rbRunRegularly", "cbTime")]
        [InlineData("rbRunUntilSuccess", "cbTime")]
        [InlineData("rbRunOnlyIfNetworkNotReachable", "cbRunEvenIfNetworkNotReachable")]
        public void ScheduleControl_types_clear_and_lock_the_options_they_exclude(string typeButton, string option)
        {
            // Each case checks its option first, so the test can see the type button both clear
            // and disable it.
            ScheduleControl control = new ScheduleControl();
            CheckBox box = Find<CheckBox>(control, option);
            box.Checked = true;

            Find<RadioButton>(control, typeButton).Checked = true;
            Assert.False(box.Checked);
            Assert.False(box.Enabled);

            // Switching back to RunOnce must enable the option again.
            Find<RadioButton>(control, "rbRunOnce").Checked = true;
            Assert.True(box.Enabled);
        }
    }
}
