using System;

namespace app2.gui{

    /// <summary>
    /// A bool held by reference, so that several owners (settings objects, a settings window)
    /// share one value.
    /// </summary>
    public class BoolObjectMy{
        private bool value;

        public BoolObjectMy(bool initial){
            value = initial;
        }

        public bool getBool(){
            return value;
        }

        public void setBool(bool value){
            this.value = value;
        }
    }
}
