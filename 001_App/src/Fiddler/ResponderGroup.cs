/*
 * Groups responder rules under an id and header, keeping each rule's Group reference in step with
 * its item in a Windows Forms list view group.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Fiddler
{
    public class ResponderGroup
    {
        private string id;

        private string header;

        private System.Windows.Forms.ListViewGroup viewItem;

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string Header
        {
            get
            {
                return this.header;
            }
            set
            {
                this.header = value;
            }
        }

        internal System.Windows.Forms.ListViewGroup ViewItem
        {
            get
            {
                return this.viewItem;
            }
            set
            {
                this.viewItem = value;
            }
        }

        /// <summary>
        /// Moves the rule here from any old group; ViewItem must be set first.
        /// </summary>
        public void AddRule(ResponderRule rule)
        {
            // Re-adding a rule already here does nothing, so no duplicate list item appears.
            if (rule.Group != this)
            {
                if (rule.Group != null)
                {
                    rule.Group.RemoveRule(rule);
                }

                rule.Group = this;
                this.ViewItem.Items.Add(rule.ruleListItem);
            }
        }

        /// <summary>
        /// Clears the rule's Group and drops its list item, without checking that the rule belonged
        /// here.
        /// </summary>
        internal void RemoveRule(ResponderRule rule)
        {
            rule.Group = null;
            this.ViewItem.Items.Remove(rule.ruleListItem);
        }
    }
}
