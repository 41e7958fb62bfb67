/*
 * Edits a Schedule through radio buttons and check boxes. refreshControl copies the held Schedule
 * into the controls, and the MySchedule getter writes the controls back into that held instance
 * and returns it. Initialize swaps in another Schedule and refreshes. The constructor refreshes
 * from a new default one. The CheckedChanged handlers clear and lock options that conflict with
 * the chosen mode.
 */
using System;
using System.Windows.Forms;

using ElreVan.Policy;
namespace ElreVan.Policy.Server {
    public partial class ScheduleControl : UserControl {
        public ScheduleControl()
        {
            InitializeComponent();
            refreshControl();
        }
        #region Properties
        Schedule mySchedule = new Schedule();
        public Schedule MySchedule {
            get {
                // Checks run in a fixed order and anything unmatched falls to RunUntilSuccess, so
                // with no radio button checked the getter reports RunUntilSuccess.
                if (rbRunOnce.Checked)
                    mySchedule.MyScheduleType = ElreVan.Policy.ScheduleType.RunOnce;
                else if(rbRunOnlyIfNetworkNotReachable.Checked)
                    mySchedule.MyScheduleType = ElreVan.Policy.ScheduleType.RunOnlyIfNetworkNotReachable;
                else if (rbRunRegularly.Checked)
                    mySchedule.MyScheduleType = ElreVan.Policy.ScheduleType.RunRegularly;
                else
                    mySchedule.MyScheduleType = ElreVan.Policy.ScheduleType.RunUntilSuccess;

                mySchedule.RefreshCycle = cbRefreshCycle.Checked;
                mySchedule.RunEvenIfNetworkNotReachable = cbRunEvenIfNetworkNotReachable.Checked;
                mySchedule.StartupOrLogon = cbStartupOrLogon.Checked;
                mySchedule.IsTimeSelected = cbTime.Checked;
                // The date comes from dtDate and the time of day from dtTime, with milliseconds
                // dropped: any day in dtDate plus 13:45:10.500 in dtTime gives that day at
                // 13:45:10.
                mySchedule.Time = new DateTime(dtDate.Value.Year, dtDate.Value.Month, dtDate.Value.Day, dtTime.Value.Hour, dtTime.Value.Minute, dtTime.Value.Second);

                return mySchedule;
            }
        }
       
        /// <summary>
        /// initialize the control
        /// </summary>
        /// <param name="schedule"></param>
        public void Initialize(ElreVan.Policy.Schedule schedule) {
            this.mySchedule = schedule;
            refreshControl();
        }
        #endregion
      
        #region Methods
        private void refreshControl() {
            // Any ScheduleType other than the three named cases selects the network-not-reachable
            // button.
            switch (this.mySchedule.MyScheduleType) {
                case ScheduleType.RunOnce:
                    rbRunOnce.Checked = true;
                    break;
                case ScheduleType.RunRegularly:
                    rbRunRegularly.Checked = true;
                    break;
                case ScheduleType.RunUntilSuccess:
                    rbRunUntilSuccess.Checked = true;
                    break;
                default :
                    rbRunOnlyIfNetworkNotReachable.Checked = true;
                    break;
            }
            // Check boxes are set after the radio button because checking it runs a handler that
            // may clear cbTime or cbRunEvenIfNetworkNotReachable; assigning afterwards makes the
            // stored values the ones shown.
            cbRefreshCycle.Checked = mySchedule.RefreshCycle;
            cbRunEvenIfNetworkNotReachable.Checked = mySchedule.RunEvenIfNetworkNotReachable;
            cbStartupOrLogon.Checked = mySchedule.StartupOrLogon;
            cbTime.Checked = mySchedule.IsTimeSelected;
            // Both pickers get the whole Time and each shows its own part. A Time outside the
            // pickers' MinDate to MaxDate range makes this assignment throw
            // ArgumentOutOfRangeException.
            dtDate.Value = mySchedule.Time;
            dtTime.Value = mySchedule.Time;
        }

       
        #endregion

        #region Event Handling

        /// <summary>
        /// While regular runs are selected, the time box is cleared and locked along with both
        /// pickers. Unchecking unlocks them but does not restore the earlier tick.
        /// </summary>
        private void rbRunRegularly_CheckedChanged(object sender, EventArgs e) {
            if (rbRunRegularly.Checked) {
                cbTime.Checked = false;
                cbTime.Enabled = false;
                dtTime.Enabled = false;
                dtDate.Enabled = false;
            } else {
                cbTime.Enabled = true;
                dtTime.Enabled = true;
                dtDate.Enabled = true;
            }
        }

        private void rbRunUntilSuccess_CheckedChanged(object sender, EventArgs e) {
            if (rbRunUntilSuccess.Checked) {
                cbTime.Checked = false;
                cbTime.Enabled = false;
                dtTime.Enabled = false;
                dtDate.Enabled = false;
            } else {
                cbTime.Enabled = true;
                dtTime.Enabled = true;
                dtDate.Enabled = true;
            }
        }

        /// <summary>
        /// While this mode is selected, the run-even box is cleared and locked; leaving the mode
        /// only unlocks it.
        /// </summary>
        private void rbRunOnlyIfNetworkNotReachable_CheckedChanged(object sender, EventArgs e) {
            if (rbRunOnlyIfNetworkNotReachable.Checked) {
                cbRunEvenIfNetworkNotReachable.Checked = false;
                cbRunEvenIfNetworkNotReachable.Enabled = false;
            } else {
                cbRunEvenIfNetworkNotReachable.Enabled = true;
            }
        }

        #endregion
    }
}
