using System;
using System.Collections;
using System.Windows.Forms;

using app2.contextContr;

namespace app2.customGui{

    /// <summary>
    /// List of rows in details view. The first value of a row is its Text, the others its
    /// sub-items. Selection and checking events go to ControllContext.
    /// </summary>
    class MyListView1 : ListView{

        public MyListView1(string col1, string col2, int mode, bool checkBoxes)
            : this(new string[]{col1, col2}, mode, checkBoxes){
        }

        public MyListView1(string col1, string col2, string col3, int mode, bool checkBoxes)
            : this(new string[]{col1, col2, col3}, mode, checkBoxes){
        }

        public MyListView1(string col1, string col2, string col3, string col4, int mode, bool checkBoxes)
            : this(new string[]{col1, col2, col3, col4}, mode, checkBoxes){
        }

        public MyListView1(string col1, string col2, string col3, string col4, string col5, int mode, bool checkBoxes)
            : this(new string[]{col1, col2, col3, col4, col5}, mode, checkBoxes){
        }

        /// <summary>
        /// The mode number the callers pass has no effect on the list.
        /// </summary>
        private MyListView1(string[] columns, int mode, bool checkBoxes){
            this.View = View.Details;
            this.FullRowSelect = true;
            this.GridLines = true;
            this.HideSelection = false;
            this.MultiSelect = true;
            this.CheckBoxes = checkBoxes;

            foreach(string column in columns){
                this.Columns.Add(column);
            }

            ControllContext cc = ControllContext.InstanceCC;
            this.SelectedIndexChanged += new EventHandler(cc.SelectedIndexChanged_Event);
            this.ItemActivate += new EventHandler(cc.filterItem_Clicked);
            this.ItemCheck += new ItemCheckEventHandler(cc.ItemCheck_Event);
            this.ItemChecked += new ItemCheckedEventHandler(cc.ItemChecked_Event);
        }

        /// <summary>
        /// Indexes (int) of the checked rows, in row order.
        /// </summary>
        public IList CheckedItemsMy{
            get{
                ArrayList checkedAL = new ArrayList();
                foreach(ListViewItem lvi in this.Items){
                    if(lvi.Checked){
                        checkedAL.Add(lvi.Index);
                    }
                }
                return checkedAL;
            }
        }

        /// <summary>
        /// Appends a row; a null value shows as an empty cell.
        /// </summary>
        public ListViewItem AddData(params string[] columns){
            ListViewItem lvi = new ListViewItem(columns[0] == null ? "" : columns[0]);
            for(int i = 1; i < columns.Length; i++){
                lvi.SubItems.Add(columns[i] == null ? "" : columns[i]);
            }
            return this.Items.Add(lvi);
        }

        /// <summary>
        /// Appends a row whose Name and Tag are the given name (the device ID).
        /// </summary>
        public ListViewItem AddDataWithName(string name, string col1, string col2, string col3){
            ListViewItem lvi = AddData(col1, col2, col3);
            lvi.Name = name;
            lvi.Tag = name;
            return lvi;
        }

        /// <summary>
        /// One width per column, in column order; 0 hides the column.
        /// </summary>
        public void setColumnWidth(params int[] widths){
            for(int i = 0; i < widths.Length && i < this.Columns.Count; i++){
                this.Columns[i].Width = widths[i];
            }
        }
    }
}
