using System;
using System.Collections.Generic;
using System.Text;

namespace app2.dataManipulation{

    /// <summary>
    /// A list whose ToString joins its items' ToString with no separator, for example the export
    /// flags "0010000".
    /// </summary>
    public class ListMyToString<T> : List<T>{

        public ListMyToString(int capacity) : base(capacity){
        }

        public override string ToString(){
            StringBuilder sb = new StringBuilder();
            foreach(T item in this){
                sb.Append(item.ToString());
            }
            return sb.ToString();
        }
    }
}
