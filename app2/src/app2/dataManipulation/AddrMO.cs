/*
 * Holds one household's address fields and its devices, kept twice: in devicesL in the order
 * added, and in devicesHT keyed by device ID. addDevice fills both collections. updateFill
 * recomputes the done count, the device total and the two error flags from the devices' current
 * statuses. The matching getters only return what the last updateFill stored, so call updateFill
 * after adding devices or changing statuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using app2.contextContr;

namespace app2.dataManipulation{

    /// <summary>
    /// One household of the measurement list: town, street, house number, flat, floor, first and
    /// last name, with its devices. Two households may share a flat number; the last name tells
    /// them apart.
    /// </summary>
    [Serializable]
    public class AddrMO{
        private string town, streetName, streetNumber, flatNumber, floorNumber, firstName, lastName;
        // device ID -> the device's value dictionary (the same object as DeviceMO.MeasureValues)
        private Hashtable devicesHT = new Hashtable();
        /// <summary>
        /// updateFill walks this list; devicesHT only gives lookup by ID.
        /// </summary>
        private List<DeviceMO> devicesL = new List<DeviceMO>();

        /// <summary>
        /// Only updateFill sets these; before its first call they read 0 and false.
        /// </summary>
        private int devicesDone, devicesCountAll;
        private bool containsErr, containUserManipErr;

        public AddrMO(string town, string streetName, string streetNumber, string flatNumber, string floorNumber, string firstName, string lastName){
            this.town = town;
            this.streetName = streetName;
            this.streetNumber = streetNumber;
            this.flatNumber = flatNumber;
            this.floorNumber = floorNumber;
            this.firstName = firstName;
            this.lastName = lastName;
        }

        public void addDevice(DeviceMO dmo){
            devicesL.Add(dmo);
            // Hashtable.Add throws ArgumentException when the ID is already a key, after the
            // device has already gone into devicesL.
            devicesHT.Add(dmo.DeviceID, dmo.MeasureValues);
        }

        public string Town{
            get{ return town; }
        }
        public string StreetName{
            get{ return streetName; }
        }
        public string StreetNumber{
            get{ return streetNumber; }
        }
        public string FlatNumber{
            get{ return flatNumber; }
        }
        public string FloorNumber{
            get{ return floorNumber; }
        }
        public string FirstName{
            get{ return firstName; }
        }
        public string LastName{
            get{ return lastName; }
        }

        /// <summary>
        /// DevicesHT and getDevicesHT hand out the same table object, so a change made through
        /// either one changes this address's table.
        /// </summary>
        public Hashtable DevicesHT{
            get{ return devicesHT; }
        }

        public Hashtable getDevicesHT(){
            return devicesHT;
        }

        /// <summary>
        /// Counts the read devices (status up to Exported) and notes whether any device shows an
        /// error or a user manipulation.
        /// </summary>
        public void updateFill(){
            devicesDone = 0;
            devicesCountAll = devicesL.Count;
            containsErr = false;
            containUserManipErr = false;
            foreach(DeviceMO dmo in devicesL){
                MeasureStatus status = dmo.MeasureStatus;
                // Ok (0) through Exported (5) count as done. For three devices with Ok, Attempted
                // and Error_conn, DevicesDone is 1, DevicesCountAll is 3 and ContainsErr is true.
                if((int)status <= (int)MeasureStatus.Exported){
                    devicesDone++;
                }
                // Statuses not listed here, such as NotCompleted or ChangedRF, set neither flag.
                // ErrValueOK counts as done and also sets containsErr.
                switch(status){
                    case MeasureStatus.ErrUserManipValueOK:
                        containUserManipErr = true;
                        break;
                    case MeasureStatus.ErrValueOK:
                    case MeasureStatus.Error_AddrId:
                    case MeasureStatus.Error_RfAddr:
                    case MeasureStatus.Error_conn:
                    case MeasureStatus.Error_signal:
                    case MeasureStatus.Error_usr:
                    case MeasureStatus.Error_dev:
                        containsErr = true;
                        break;
                }
            }
        }

        public int DevicesDone{
            get{ return devicesDone; }
        }
        public int DevicesCountAll{
            get{ return devicesCountAll; }
        }
        public bool ContainsErr{
            get{ return containsErr; }
        }
        public bool ContainUserManipErr{
            get{ return containUserManipErr; }
        }
    }
}
