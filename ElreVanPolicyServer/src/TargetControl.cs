/*
 * Picks a package target: a target type, a distinguished name from a combo box filled by an Active
 * Directory query, and a computer or user configuration type. Initialize stores the target and the
 * scope of management, then refreshControl checks the matching radio buttons. Each type button's
 * handler reloads the name list with an LDAP filter. PackageTarget reads the selection back as a
 * new Target.
 */
using System;
using System.Windows.Forms;
using ElreVan.Policy;
namespace ElreVan.Policy.Server
{
    public partial class TargetControl : UserControl
    {
       /// <summary>
       /// Target to display, or null to show defaults; only refreshControl reads it.
       /// </summary>
       Target target = null;
       /// <summary>
       /// Its DN bounds the name lookups for every type except Group. When it is null, a null scope
       /// is passed.
       /// </summary>
       Target scopeOfManagement = null;
        public Target PackageTarget {
            get {
                // Unmatched buttons fall back to Computer and Domain. For example, rbGroup and
                // rbptUser checked with text X give Target(User, Group, X).
                ConfigurationType confType = ConfigurationType.Computer;
                if (rbptUser.Checked)
                    confType = ConfigurationType.User;

                TargetType type = TargetType.Domain;
                if (rbOU.Checked)
                    type = TargetType.OU;
                else if (rbGroup.Checked)
                    type = TargetType.Group;
                else if (rbComputer.Checked)
                    type = TargetType.Computer;
                else if (rbUser.Checked)
                    type = TargetType.User;
                
                // The name is the combo box text, so a typed value that is not in the list is
                // returned as it is.
                return new Target(confType, type, comboBoxTargetName.Text);
            }
        }

        public void Initialize(Target packageTarget, Target scopeOfManagement) {
            this.target = packageTarget;
            this.scopeOfManagement = scopeOfManagement;
            // Unchecked first, so the type refreshControl checks always fires its handler and
            // reloads the names within this scope, also when that type was already checked.
            rbDomain.Checked = rbOU.Checked = rbGroup.Checked = rbComputer.Checked = rbUser.Checked = false;
            refreshControl(); 
        }
        public TargetControl()
        {
            InitializeComponent();
            refreshControl();
        }

        #region Methods
        private void refreshControl() {
            if (this.target != null) {
                // Checking a type button runs its handler, which reloads the list and empties the
                // text, so the DN is written only after this switch.
                switch (target.Type) {
                    case TargetType.Domain:
                        rbDomain.Checked = true;
                        break;
                    case TargetType.Computer:
                        rbComputer.Checked = true;
                        break;
                    case TargetType.Group:
                        rbGroup.Checked = true;
                        break;
                    case TargetType.OU:
                        rbOU.Checked = true;
                        break;
                    case TargetType.User:
                        rbUser.Checked = true;
                        break;
                }
                // This runs after the type is set, so the stored ConfType overrides the package
                // type that the Computer and User handlers force.
                switch (target.ConfType) {
                    case ConfigurationType.Computer:
                        rbptComputer.Checked = true;
                        break;
                    case ConfigurationType.User:
                        rbptUser.Checked = true;
                        break;
                }
                comboBoxTargetName.Text = target.DN;
            } else {
                rbptComputer.Checked = true;
                rbDomain.Checked = true;
            }
        }
        string getScopeDN() {
            string scopeDN = null;
            if (scopeOfManagement != null)
                scopeDN = scopeOfManagement.DN;
            return scopeDN;
        
        }
        private void updateTargetName(string scopeDN, string filter) {
            this.comboBoxTargetName.Items.Clear();
            foreach (string targetDN in ActiveDirectoryUtility.GetObjectDNList(scopeDN, filter)) {
                this.comboBoxTargetName.Items.Add(targetDN);
            }
            // Emptied so that a name picked for the previous target type does not remain.
            this.comboBoxTargetName.Text = "";
        }
        #endregion

        #region Event Handling

        private void rbDomain_CheckedChanged(object sender, EventArgs e) {
            if (rbDomain.Checked)
                updateTargetName(getScopeDN(),"(objectcategory=domain)");
        }

        private void rbOU_CheckedChanged(object sender, EventArgs e) {
            if (rbOU.Checked) {

                updateTargetName(getScopeDN(),"(objectcategory=organizationalunit)");
            
            }
        }

        private void rbGroup_CheckedChanged(object sender, EventArgs e) {
            if (rbGroup.Checked) {
                // Groups are listed with a null scope instead of the scope DN that the other types
                // use.
                updateTargetName(null,"(objectcategory=group)");
            }
        }

        private void rbComputer_CheckedChanged(object sender, EventArgs e) {
            if (rbComputer.Checked) {
                updateTargetName(getScopeDN(),"(objectcategory=computer)");
                // A computer target allows only the Computer package type. Leaving Computer
                // unlocks User without changing the choice.
                rbptUser.Enabled = false;
                rbptComputer.Checked = true;
            } else {
                rbptUser.Enabled = true;
            }
        }

        private void rbUser_CheckedChanged(object sender, EventArgs e) {
            if (rbUser.Checked) {
                updateTargetName(getScopeDN(),"(objectcategory=person)");
                rbptComputer.Enabled = false;
                rbptUser.Checked = true;
            } else {
                rbptComputer.Enabled = true;
                rbptComputer.Checked = true;
            }
        }

        #endregion
       
    }
}
