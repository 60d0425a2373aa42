using System;
using System.Windows.Forms;

namespace app2.customGui{

    /// <summary>
    /// Menu item that carries an object, e.g. the saved-state file it loads.
    /// </summary>
    class MenuItemMy : MenuItem{
        private object tagMy;

        public object TagMy{
            get{
                return tagMy;
            }
            set{
                tagMy = value;
            }
        }
    }
}
