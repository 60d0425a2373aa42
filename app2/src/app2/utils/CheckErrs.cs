/*
 * Runs a set of user-manipulation checks on one DeviceMO's measured values and records a message
 * on the device for each failure. checkAndSetUserManErrs combines five checks with &=, which
 * evaluates every check even after one has failed. If any check fails it sets MeasureStatus to
 * ErrUserManipValueOK; if all pass it calls resetDisplyUserManipulation. Each check reads its rule
 * from an AppContext table, parses the part of a value before the first '*', and compares it with
 * a limit. Every check swallows exceptions and then reports a pass, and all of them share the
 * scratch fields of the single instance.
 */
using app2.contextContr;
using AppContext = app2.contextContr.AppContext;
using app2.dataManipulation;
using System;


namespace app2.utils
{
    class CheckErrs
    {
        /// <summary>
        /// The single shared instance; the constructor is private.
        /// </summary>
        public static CheckErrs InstaceChE=new CheckErrs();

        /// <summary>
        /// Scratch state shared by all checks; each check assigns what it reads before using it.
        /// </summary>
        String tempKey1;
        String tempKey2;
        float tempFl1;
        float tempFl2;
        Object[] config;

        bool tempBl;

        private CheckErrs()
        {

        }

        public void checkAndSetUserManErrs(DeviceMO devMOTemp)
        {
            tempBl = true;
            tempBl &= checkUserManip_ConcumptionDiffs(devMOTemp);
            tempBl &= checkUserManip_Backflow(devMOTemp);
            tempBl &= checkUserManip_NonZeroVals(devMOTemp);
            tempBl &= checkUserManip_WmRemoved(devMOTemp);
            tempBl &= checkUserManip_Unmount(devMOTemp);

            if (!tempBl)
            {
                devMOTemp.MeasureStatus = contextContr.MeasureStatus.ErrUserManipValueOK;
            }
            else
            {
                devMOTemp.resetDisplyUserManipulation();
            }
        }

        /// <summary>
        /// Compares consecutive readings keyed config[0] plus an index, from config[1] up to but
        /// not including config[2]. A rise above SettingConsumpDiff.ActualVal/1000 fails. Example:
        /// config ("V", 1, 4), V1 "10.0*", V2 "11.5*", ActualVal 1000 gives a limit of 1.0. Since
        /// 11.5 - 10.0 = 1.5 &gt; 1.0, the message "1.5 (V2 - V1)" is added and the check returns
        /// false.
        /// </summary>
        private bool checkUserManip_ConcumptionDiffs(DeviceMO devMOTemp)
        {
            try
            {
                if (AppContext.ERR_USER_MAX_CONSUMPT_DIFF.ContainsKey(devMOTemp.DeviceType))
                {
                    config = AppContext.ERR_USER_MAX_CONSUMPT_DIFF[devMOTemp.DeviceType];
                    tempKey2 = (String)config[0] + ((int)config[1]);
                    if (devMOTemp.MeasureValues.ContainsKey(tempKey2))
                    {
                        tempFl2 = float.Parse(devMOTemp.MeasureValues[tempKey2].Split(new char[] { '*' })[0]
                            ,AppContext.InstanceAC.NFI);

                        // When a key is missing, tempFl2 keeps the last parsed value, so the next
                        // present reading is compared with it; once a reading is 0 or below, no
                        // later pair is compared.
                        for (int cntr = (int)config[1] + 1; cntr < (int)config[2]; cntr++)
                        {
                            tempKey1 = tempKey2;
                            tempKey2 = (String)config[0] + cntr;

                            if (tempFl2 > 0f
                                && devMOTemp.MeasureValues.ContainsKey(tempKey2))
                            {
                                tempFl1 = tempFl2;
                                tempFl2 = float.Parse(devMOTemp.MeasureValues[tempKey2].Split(new char[] { '*' })[0],AppContext.InstanceAC.NFI);

                                if (tempFl2 - tempFl1 > AppContext.InstanceAC.SettingConsumpDiff.ActualVal / 1000f)
                                {
                                    devMOTemp.addErrUserManip(tempFl2 - tempFl1 + " (" + tempKey2 + " - " + tempKey1 + ")", "Veliký rozdíl spotřeby");
                                    return false;
                                }
                                else
                                {
                                    // A pair within the limit asks the device to remove a message
                                    // built exactly like the failure text.
                                    devMOTemp.remErrUserManip(tempFl2 - tempFl1 + " (" + tempKey2 + " - " + tempKey1 + ")");
                                }
                            }
                        } //for
                    }
                }
            }
            catch (Exception) {
            }
            return true;
        }

        /// <summary>
        /// Gets the rule ID for this device type through getIfModifiedID and fails when the value
        /// under config[0] exceeds SettingBackFlow.ActualVal/1000. Example: ActualVal 50 gives
        /// 0.05, so "0.07*" fails. config must have more than two entries, although only config[0]
        /// is read.
        /// </summary>
        private bool checkUserManip_Backflow(DeviceMO devMOTemp)
        {
            try
            {
                String backFlowID = ControllContext.InstanceCC.getIfModifiedID(devMOTemp.DeviceType, AppContext.ERR_USER_BACK_FLOW);

                if (!string.IsNullOrEmpty(backFlowID))
                {
                    config = AppContext.ERR_USER_BACK_FLOW[backFlowID];

                    if (config != null && config.Length > 2)
                    {
                        tempKey2 = (String)config[0];
                        if (devMOTemp.MeasureValues.ContainsKey(tempKey2))
                        {
                            tempFl2 = float.Parse(devMOTemp.MeasureValues[tempKey2].Split(new char[] { '*' })[0],AppContext.InstanceAC.NFI);
                            if (tempFl2 > AppContext.InstanceAC.SettingBackFlow.ActualVal / 1000f)
                            {
                                devMOTemp.addErrUserManip(devMOTemp.MeasureValues[tempKey2] + " (" + tempKey2 + ")", "Veliký zpětný průtok");
                                return false;
                            }
                            else
                            {
                                devMOTemp.remErrUserManip(devMOTemp.MeasureValues[tempKey2] + " (" + tempKey2 + ")");
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Follows the backflow pattern, but the value is converted to seconds by
        /// Utils.getSecondsFrom_C38 and compared with SettingWmRemoved.ActualVal directly, with no
        /// division by 1000.
        /// </summary>
        private bool checkUserManip_WmRemoved(DeviceMO devMOTemp)
        {
            try
            {
                String wmRemovedID = ControllContext.InstanceCC.getIfModifiedID(devMOTemp.DeviceType, AppContext.ERR_USER_WM_REMOVED_TIME);

                if (!string.IsNullOrEmpty(wmRemovedID))
                {
                    config = AppContext.ERR_USER_WM_REMOVED_TIME[wmRemovedID];

                    if (config != null && config.Length > 2)
                    {
                        tempKey2 = (String)config[0];
                        if (devMOTemp.MeasureValues.ContainsKey(tempKey2))
                        {
                            int seconds = Utils.getSecondsFrom_C38(
                                devMOTemp.MeasureValues[tempKey2].Split(new char[] { '*' })[0]);


                            if (seconds > AppContext.InstanceAC.SettingWmRemoved.ActualVal)    //WM_REMOVED too long
                            {
                                    devMOTemp.addErrUserManip(
                                        devMOTemp.MeasureValues[tempKey2]+" ("+tempKey2+")",
                                        "Porušení elektronické plomby");
                                    return false;                              
                            }
                            else
                            {
                                devMOTemp.remErrUserManip(
                                    devMOTemp.MeasureValues[tempKey2] + " (" + tempKey2 + ")");
                            }
                        }
                    }
                }

            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// This check does not stop at the first failure: every configured measure ID is tested.
        /// Each hit adds a message with the map's text for that ID, and a passing value removes
        /// nothing. A value fails when its part before '*' contains any character of
        /// AppContext.FILTER_NON_ZERO.
        /// </summary>
        private bool checkUserManip_NonZeroVals(DeviceMO devMOTemp)
        {
            bool retB = true;
            try
            {
                if (AppContext.ERR_USER_CHECK_NON_ZERO.ContainsKey(devMOTemp.DeviceType))
                {
                    System.Collections.Generic.Dictionary<String, String> nonZeroMapTemp = AppContext.ERR_USER_CHECK_NON_ZERO[devMOTemp.DeviceType];

                    if (nonZeroMapTemp != null)
                    {
                        String measureTempStr;

                        foreach ( String measureID in nonZeroMapTemp.Keys)
                        {
                            if (devMOTemp.MeasureValues.ContainsKey(measureID))
                            {
                                measureTempStr = devMOTemp.MeasureValues[measureID];
                                if (measureTempStr.Split('*')[0].IndexOfAny(AppContext.FILTER_NON_ZERO) > -1)
                                {
                                    devMOTemp.addErrUserManip(measureTempStr, nonZeroMapTemp[measureID]+"("+measureID+")");
                                    retB = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return retB;
        }

        /// <summary>
        /// Parses the value under config[0] as an integer and fails when it shares any bit with the
        /// mask config[1], using config[2] as the message. Example: value "6*" with mask 4 gives 6
        /// &amp; 4 = 4 &gt; 0, a failure; mask 8 gives 0, a pass.
        /// </summary>
        private bool checkUserManip_Unmount(DeviceMO devMOTemp)
        {
            try
            {
                if (AppContext.ERR_USER_RTN_DOWN_LOG_AND.ContainsKey(devMOTemp.DeviceType))
                {
                    config = AppContext.ERR_USER_RTN_DOWN_LOG_AND[devMOTemp.DeviceType];

                    if (config != null && config.Length > 2)
                    {
                        if (devMOTemp.MeasureValues.ContainsKey((String)config[0]))
                        {
                            tempKey2 = (String)config[0];
                            // A value that is not an integer throws, and the catch below turns
                            // that into a pass.
                            int resultInt = Int32.Parse(devMOTemp.MeasureValues[tempKey2].Split(new char[] { '*' })[0]);

                            if ((resultInt & (int)config[1]) > 0)
                            {
                                devMOTemp.addErrUserManip(devMOTemp.MeasureValues[tempKey2]+" ("+tempKey2+")", (String)config[2]);
                                return false;
                            }
                        }
                    }

                }
            }
            catch (Exception) { }
            return true;
        }
    }
}
