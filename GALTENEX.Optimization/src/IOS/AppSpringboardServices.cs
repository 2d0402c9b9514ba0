/*
 * Asks an iOS device's springboard service for its home-screen icon layout and sorts the apps it
 * lists into user and system lists, plus a third list of apps whose identifier is not on a fixed
 * list. GetAppBySpritBoardService opens a device session and the service, sends a getIconState
 * request, receives one binary property list and walks it. Top-level arrays hold dictionaries that
 * are either single app entries or entries with a listType. Folder entries are walked one level
 * deeper into their icon lists, and newsstand entries become one fixed system app. The service
 * handle lives in a field shared by the start, stop and icon routines, so a request must be sent
 * between a successful start and the stop.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using GALTENEX.Serialization;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// 通过Springboardservices服务来获取App信息
    /// </summary>
    internal class AppSpringboardServices
    {
        /// <summary>
        /// Device whose session is opened and closed around each service connection.
        /// </summary>
        SmartDevice iphonedev;
        /// <summary>
        /// Open springboard connection; null whenever no connection is held. StartSpritBoardService
        /// sets it and StopSpritBoardService disposes and clears it.
        /// </summary>
        Service SpringboardServices = null;
        public AppSpringboardServices(SmartDevice dev)
        {
            iphonedev = dev;
            SpringboardServices = null;
        }

        /// <summary>
        /// 关闭服务连接
        /// </summary>
        public virtual void Stop()
        {
            // Works even when no connection is open, since the stop routine checks the field for
            // null before disposing.
            StopSpritBoardService();
        }

        /// <summary>
        /// 通过疯抢板服务来获取应用应用信息
        /// </summary>
        public bool GetAppBySpritBoardService(ref List<AppItemInfo> userapplist, ref List<AppItemInfo> sysapplist, ref List<AppItemInfo> mbdbapplist)
        {
            bool res = false;
            // Only the user and system lists are cleared; entries already in mbdbapplist are kept,
            // and new ones are appended after them.
            userapplist.Clear();
            sysapplist.Clear();
            // A failed start is retried once, after tearing down any half-open session and waiting
            // two seconds; if the second start also fails, res stays false and nothing is sent.
            res = StartSpritBoardService();
            if (!res)
            {
                StopSpritBoardService();//fix bug:apps only show part on device screen
                System.Threading.Thread.Sleep(2000);
                res = StartSpritBoardService();
            }
            try
            {               
                // The request is built even when the start failed, but it is only sent when res is
                // true and the service exists.
                byte[] pbyBuf = CreateGetAppName();
                if (res && SpringboardServices != null)
                {
                    res = SpringboardServices.NetSend(pbyBuf);
                    if (res)
                    {
                        NSPropertyList plist;
                        // The reply is read as one binary plist, and parsing happens only when
                        // both the send and the receive report success.
                        res = SpringboardServices.ReceiveBinaryPacket(out plist);
                        if (res && plist != null)
                        {
                            GetAppsFromPlist(plist, userapplist, sysapplist, mbdbapplist);
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetAppBySpritBoardService failed: " + e.Message, LogerLevel.Error);
                res = false;
            }
            finally
            {
                // The connection and session are closed here whether parsing succeeded, failed or
                // threw, so every call opens a fresh connection.
                StopSpritBoardService();
            }
            // True means the reply was received; it can be true with empty lists if the plist held
            // no app entries.
            return res;
        }
      
        /// <summary>
        /// 解析iPhone返回的信息
        /// </summary>
        /// <param name="plist"></param>
        private void GetAppsFromPlist(NSPropertyList plist, List<AppItemInfo> userapplist, List<AppItemInfo> sysapplist, List<AppItemInfo> mbdbapplist)
        {
            // Within each array, dictionaries that carry a listType key are containers (folder or
            // newsstand), every other dictionary is treated as one app, and items that are not
            // dictionaries are skipped.
            if (plist != null && plist.ContentArray.Count > 0)
            {
                foreach (NSArray array in plist.ContentArray)
                {
                    if (array.Count > 0)
                    {
                        for (int k = 0; k < array.Count; k++)
                        {
                            if (array[k] is NSDictionary)
                            {
                                NSDictionary dic = array[k] as NSDictionary;
                                if (dic.ContainsKey("listType"))
                                {
                                    GetListTypeDic(dic, userapplist, sysapplist, mbdbapplist);
                                }
                                else
                                {
                                    GetAppInfo(dic, userapplist, sysapplist, mbdbapplist);
                                }
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// 处理特殊的DIc
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="userapplist"></param>
        /// <param name="sysapplist"></param>
        private void GetListTypeDic(NSDictionary dic, List<AppItemInfo> userapplist, List<AppItemInfo> sysapplist, List<AppItemInfo> mbdbapplist)
        {
            string listType = string.Empty;
            listType = dic["listType"] as string;
            // The match is case-insensitive and by substring: a listType of "Folder" lower-cases
            // to "folder" and takes the folder branch. A value matching neither branch adds
            // nothing to any list.
            if (listType.ToLower().Contains("folder"))
            {
                if (dic.ContainsKey("iconLists"))
                {
                    // iconLists holds an array of arrays of app dictionaries, which
                    // GetFolderApplist walks.
                    NSArray folderapplist = dic["iconLists"] as NSArray;
                    GetFolderApplist(folderapplist, userapplist, sysapplist, mbdbapplist);
                }
            }
            else if (listType.ToLower().Contains("newsstand"))
            {
                // The newsstand entry gets a fixed identifier and size rather than values from the
                // device, is always classed as system, and is not checked against the mbdb filter.
                AppItemInfo tempApp = new AppItemInfo();
                tempApp.Identifier = "com.apple.newsstand";
                tempApp.AppSize = 28626124;
                if (dic.ContainsKey("displayName"))
                {
                    tempApp.DisplayName = dic["displayName"] as string;
                }
                tempApp.Type = AppUser.System;
                if (sysapplist != null)
                {
                    sysapplist.Add(tempApp);
                }
            }
        }

        /// <summary>
        /// 获取文件夹里的App信息
        /// </summary>
        /// <param name="folderapplist"></param>
        /// <param name="userapplist"></param>
        /// <param name="sysapplist"></param>
        /// <param name="mbdbapplist"></param>
        private void GetFolderApplist(NSArray folderapplist, List<AppItemInfo> userapplist, List<AppItemInfo> sysapplist, List<AppItemInfo> mbdbapplist)
        {
            // Only two nested array levels are walked, and every dictionary found there goes to
            // GetAppInfo, even one that carries a listType key.
            if (folderapplist.Count > 0)
            {
                for (int iindex = 0; iindex < folderapplist.Count; iindex++)
                {
                    if (folderapplist[iindex] is NSArray)
                    {
                        NSArray temparray = folderapplist[iindex] as NSArray;
                        for (int m = 0; m < temparray.Count; m++)
                        {
                            if (temparray[m] is NSDictionary)
                            {
                                NSDictionary tempdic = temparray[m] as NSDictionary;
                                GetAppInfo(tempdic, userapplist, sysapplist, mbdbapplist);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds one AppItemInfo from the known keys; missing keys leave the defaults. The entry
        /// is filed only when its identifier is non-empty: into the user or system list by
        /// AppManger.IsiPhoneSystemApp, and also into mbdbapplist when IsNeedWriteMbdbApp allows
        /// it. An entry without an identifier is returned but put in no list. Exceptions are logged
        /// with the dictionary and swallowed, so one bad entry does not stop the walk.
        /// </summary>
        private AppItemInfo GetAppInfo(NSDictionary dic, List<AppItemInfo> userapplist, List<AppItemInfo> sysapplist, List<AppItemInfo> mbdbapplist)
        {
            AppItemInfo tempApp = new AppItemInfo();
            try
            {
                if (dic.ContainsKey("displayName"))
                {
                    tempApp.DisplayName = dic["displayName"] as string;
                }
                if (dic.ContainsKey("displayIdentifier"))
                {
                    tempApp.Identifier = dic["displayIdentifier"] as string;
                }
                if (dic.ContainsKey("bundleVersion"))
                {
                    tempApp.Version = dic["bundleVersion"] as string;
                }
                if (dic.ContainsKey("iconModDate"))
                {
                    tempApp.InstallTime = dic["iconModDate"].ToString();
                }
                if (!string.IsNullOrEmpty(tempApp.Identifier))
                {
                    if (!AppManger.IsiPhoneSystemApp(tempApp.Identifier))
                    {
                        tempApp.Type = AppUser.User;
                        if (userapplist != null)
                        {
                            userapplist.Add(tempApp);
                        }
                    }
                    else
                    {
                        tempApp.Type = AppUser.System;
                        if (sysapplist != null)
                        {
                            sysapplist.Add(tempApp);
                        }
                    }

                    // An app can land both in its user or system list and in mbdbapplist; system
                    // apps qualify too unless their identifier is on the fixed list.
                    if (IsNeedWriteMbdbApp(tempApp.Identifier))
                    {
                        mbdbapplist.Add(tempApp);
                    }
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine(dic.ToString() + ", GetAppFromRecv failed :" + e, LogerLevel.Error);
            }
            return tempApp;
        }

        /// <summary>
        /// 启动SpritBoardSevice
        /// </summary>
        /// <returns></returns>
        private bool StartSpritBoardService()
        {
            // The session is opened first, and the service is then created on the device handle.
            // On either failure it returns false without closing anything, which leaves cleanup to
            // the caller's stop call.
            bool res = true;
            try
            {
                string svcName = "com.apple.springboardservices";
               
                res = iphonedev.StartSession();
                if (!res)
                {
                    Loger.WriteLine("StartSpritBoardService StartSession failed!", LogerLevel.Error);
                    return res;
                }               
                // The field is overwritten here, so an earlier connection must be stopped first,
                // as the retry in GetAppBySpritBoardService does.
                SpringboardServices = new Service(iphonedev.deviceHandle);
                res = SpringboardServices.Create(svcName);
                if (!res)
                {
                    Loger.WriteLine("StartSpritBoardService Create service failed", LogerLevel.Error);
                    return res;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartSpritBoardService failed: " + e.Message, LogerLevel.Error);
                res = false;
            }
            return res;
        }

        /// <summary>
        /// 结束Sprit服务
        /// </summary>
        /// <returns></returns>
        private bool StopSpritBoardService()
        {
            // The service is disposed before the field is cleared. The session is then ended even
            // when no service was open, and the result is always true.
            if (SpringboardServices != null)
            {
                SpringboardServices.Dispose();
                SpringboardServices = null;
            }
            iphonedev.StopSession();
            
            return true;
        }

        /// <summary>
        /// 获取对应App对应的图标
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        private Bitmap GetAppIcon(string appid)
        {
            // Sends getIconPNGData for one bundle id on the already-open connection and converts
            // the binary plist reply to XML text. The PNG is decoded only when a pngData key is
            // present; any failure is logged and null is returned.
            Bitmap bmp = null;
            try
            {
                byte[] pbyBuf = CreateGetAppIcon(appid);               
                byte[] recv;
                if (SpringboardServices.NetSend(pbyBuf))
                {
                    if (SpringboardServices.NetReceive(out recv))
                    {
                        byte[] plistxml;
                        PListHelper.Plist2XML(recv, out plistxml);
                       
                        string plisResult = Encoding.UTF8.GetString(plistxml);
                        if (plisResult.Contains("<key>pngData</key>"))
                        {
                            bmp = GetAppPng(plisResult);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("SendAppIconSync failed: " + e.Message, LogerLevel.Error);
            }
            return bmp;
        }

        /// <summary>
        /// 解析App图标
        /// </summary>
        /// <param name="strRecv"></param>
        /// <returns></returns>
        private Bitmap GetAppPng(string strRecv)
        {
            // Splitting on the data tags gives the text before, between and after them, so index 1
            // is the content of the first data block, decoded as Base64. A reply without a data
            // tag leaves index 1 out of range; that is caught and null is returned.
            Bitmap bmpRet = null;
            try
            {
                string[] delimiters = { "<data>", "</data>" };
                string[] strEleRet = strRecv.Split(delimiters, StringSplitOptions.None);               
                byte[] bt = Convert.FromBase64String(strEleRet[1]);               
                System.IO.MemoryStream ms = new System.IO.MemoryStream(bt, 0, bt.Length);                
                ms.Write(bt, 0, bt.Length);                
                ms.Position = 0;
                // The decoded image is copied into a new Bitmap so the result no longer depends on
                // the stream, which is closed afterwards.
                using (Bitmap png = new Bitmap(ms))
                {
                    bmpRet = new Bitmap(png);
                }
                ms.Close();                              
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetAppPng failed" + e.Message, LogerLevel.Error);
            }
            return bmpRet;
        }

        /// <summary>
        /// 过滤掉系统应用
        /// </summary>
        /// <param name="AppID"></param>
        /// <returns></returns>
        private bool IsNeedWriteMbdbApp(string AppID)
        {
            // Returns false only when the identifier equals one of the listed identifiers,
            // ignoring case. For example, "com.apple.camera" and "COM.APPLE.CAMERA" both give
            // false, while any id absent from the list gives true.
            bool needWrite = true;
            string[] sysApp = {
                                  "com.apple.mobilephone",
                                  "com.apple.Music",
                                  "com.apple.MobileSMS",
                                  "com.apple.mobilecal",
                                  "com.apple.mobileslideshow",
                                  "com.apple.camera",
                                  "com.apple.mobiletimer",
                                  "com.apple.videos",
                                  "com.apple.mobilenotes",
                                  "com.apple.reminders",
                                  "com.apple.Passbook",
                                  "com.apple.MobileStore",
                                  "com.apple.AppStore",
                                  "com.apple.Preferences",
                                  "com.apple.facetime",
                                  "com.apple.gamecenter",
                                  "com.apple.compass",
                                  "com.apple.VoiceMemos",
                                  "com.apple.MobileAddressBook",
                                  "com.apple.Bridge",
                              };
            try
            {
                // Identifiers that contain '<' or are shorter than four characters skip the list
                // and return true. A null id throws in ToLower, and the catch also yields true.
                if (AppID.ToLower().Contains("<") || AppID.Length < 4)
                {
                    return true;
                }
                for (int i = 0; i < sysApp.Length; i++)
                {
                    if (AppID.ToLower() == sysApp[i].ToLower())
                    {
                        needWrite = false;
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                needWrite = true;
                Loger.WriteLine("IsNeedWriteMbdbApp failed: " + e.Message, LogerLevel.Error);
            }
            return needWrite;
        }

        /// <summary>
        /// 创建GetAppIcon命令
        /// </summary>
        /// <param name="strAppID"></param>
        /// <returns></returns>
        private byte[] CreateGetAppIcon(string strAppID)
        {
            // bundleId selects the app whose icon the device should return.
            return PListHelper.ToPlist(new NSDictionary
            {
                {"command", "getIconPNGData"},
                {"bundleId", strAppID}
            });         
        }

        /// <summary>
        /// 创建GetAppName命令
        /// </summary>
        /// <returns></returns>
        private byte[] CreateGetAppName()
        {
            // The reply to this request is the plist that GetAppsFromPlist parses.
            return PListHelper.ToPlist(new NSDictionary
            {
                {"command", "getIconState"},
                {"formatVersion", "2"}
            });          
        }

        /// <summary>
        /// 请求文件信息
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public byte[] CreateBrowseXml(string appid)
        {
            // Returns the encoded request only; nothing in this class sends it.
            return PListHelper.ToPlist(new NSDictionary
            {
                {"Command", "VendContainer"},
                {"Identifier", appid}
            });
        }
    }
}
