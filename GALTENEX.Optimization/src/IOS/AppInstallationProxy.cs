/*
 * Lists the apps installed on an iOS device and uninstalls them through the device's
 * com.apple.mobile.installation_proxy service. Each public operation opens a device session and
 * the service through StartInstallationProxyServices, exchanges property lists over the shared
 * InstallationProxyServices field, and closes both again through StopInstallationProxyServices.
 * GetApps sends a Browse request and turns each reply batch into AppItemInfo items. For system
 * apps that report no size it fills in a size from a built-in table. UninstallApps sends one
 * Uninstall request per app through DelOneApp and spreads its share of the progress bar over the
 * apps. Stop sets a cancel flag that these loops check between steps, then tears the service and
 * session down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Serialization;

namespace GALTENEX.Optimization.IOS
{
    class AppInstallationProxy
    {
        /// <summary>
        /// Device whose session is started and stopped around every operation; its deviceHandle is
        /// what the service is created on.
        /// </summary>
        private SmartDevice iphonedev;
        /// <summary>
        /// Cancel flag set by Stop. GetApps clears it on entry, but UninstallApps does not, so a
        /// Stop issued before UninstallApps makes it quit before the first app.
        /// </summary>
        private bool bCancle;

        /// <summary>
        /// InstallationProxy服务
        /// </summary>
        private Service InstallationProxyServices;

        //系统应用字典
        private Dictionary<string, long> sysAppDic;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dev"></param>
        public AppInstallationProxy(SmartDevice dev)
        {
            this.iphonedev = dev;
            InstallationProxyServices = null;
            sysAppDic = new Dictionary<string, long>();
            // SetAppDic uses Add, so it may run only once per instance; a second run would throw
            // on the duplicate keys.
            SetAppDic();
        }

        /// <summary>
        /// 停止当前正在执行的操作
        /// </summary>
        public void Stop()
        {
            // The flag is raised before the service is torn down, so GetApps and UninstallApps
            // leave their loops at their next check instead of starting another step.
            bCancle = true;
            if (null != InstallationProxyServices)
            {
                InstallationProxyServices.Dispose();
            }
            StopInstallationProxyServices();
        }

        /// <summary>
        /// Gets a list of installed applications on the device.
        /// </summary>
        /// <returns>user or system app list</returns>
        public List<AppItemInfo> GetApps(AppUser appType)
        {
            // Reset per call so a Stop from an earlier operation does not abort this listing.
            bCancle = false;
            List<AppItemInfo> listControlInfo = new List<AppItemInfo>();

            listControlInfo.Clear();

            // Started before the try so the finally block always closes the session, even when the
            // session opened but service creation failed.
            bool bStartInstallationProxyServices = StartInstallationProxyServices();
            try
            {
                // Built even when the start failed; any exception it throws is logged by the catch
                // below.
                byte[] bSend = CreateSendXml(appType);

                if (bStartInstallationProxyServices)
                {
                    if (bStartInstallationProxyServices && InstallationProxyServices.NetSend(bSend))
                    {
                        //连续接收数据
                        NSPropertyList dicRecvInstall = null;

                        // The reply comes as a series of packets, each carrying a CurrentList
                        // batch. The loop ends when a receive fails, on cancel, on a null packet,
                        // or on a packet whose Status is Complete; that last packet is not parsed.
                        while (InstallationProxyServices.ReceivePacket(out dicRecvInstall))
                        {
                            if (bCancle || dicRecvInstall == null || string.Equals(dicRecvInstall.ContentDict.TryGetValue("Status", string.Empty), "Complete", StringComparison.OrdinalIgnoreCase))
                            {
                                break;
                            }
                            //解析数据
                            List<AppItemInfo> listRecv = AnalyseRecvInstallPlist(dicRecvInstall, appType);
                            if (listRecv.Count > 0)
                            {
                                listControlInfo.AddRange(listRecv);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; whatever was collected before the failure is still
                // returned.
                Loger.WriteLine("GetApps  failed" + e.Message, LogerLevel.Error);
            }
            finally
            {
                StopInstallationProxyServices();
            }

            // An empty list is also what a failed start or failed send produces; the log is the
            // only sign of failure.
            return listControlInfo;
        }

        /// <summary>
        /// 卸载设备上的指定应用
        /// </summary>
        /// <param name="appids">appIdentifier数组, Like com.apple.TextInput.kbd)</param>
        /// <returns>True: Success, False: Fail</returns>
        public bool UninstallApps(AppItemInfo[] appids, ISEProgress progress, int nProgress)
        {
            bool ret = true;
            bool bDelFailed = false;

            ret = StartInstallationProxyServices();
            try
            {
                if (ret)
                {
                    int nCurroPos = 0;

                    // Each app gets an equal share of nProgress. Example: nProgress 80 and 4 apps
                    // gives step 20, reported as 20, 40, 60 and 80 after each app. The step is
                    // forced to at least 1 when there are more apps than percent points.
                    int step = nProgress / appids.Length;
                    if (step <= 0)
                    {
                        step = 1;
                    }
                    nCurroPos = step;
                    foreach (AppItemInfo appid in appids)
                    {
                        // Cancel is checked before each app, so the remaining apps are skipped but
                        // the one in progress finishes.
                        if (bCancle)
                        {
                            break;
                        }
                        // A failed app does not stop the loop; the failure is remembered and
                        // decides the final result.
                        if (!DelOneApp(appid.Identifier, null))
                        {
                            Loger.WriteLine("DelOneApp failed: " + appid.DisplayName, LogerLevel.Error);
                            bDelFailed = true;
                        }
                        else
                        {
                            ret = true;
                        }

                        progress.OnProgress(nCurroPos);
                        nCurroPos += step;
                    }
                    // True only if no attempted deletion failed, so a run cancelled partway with
                    // no failures still returns true.
                    ret = !bDelFailed;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("UninstallApps failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            finally
            {
                StopInstallationProxyServices();
            }

            // The final 100 and SyncResult are reported even after a failed start or an exception.
            // Cancel takes precedence over success or failure.
            progress.OnProgress(100);
            if (bCancle)
            {
                progress.SyncResult = SESyncResult.Cancelled;
            }
            else if (ret)
            {
                progress.SyncResult = SESyncResult.Success;
            }
            else
            {
                progress.SyncResult = SESyncResult.Failed;
            }

            return ret;
        }

        /// <summary>
        /// 删除一个app
        /// </summary>
        /// <param name="strAppID"></param>
        /// <returns></returns>
        public bool DelOneApp(string strAppID, ISEProgress progress)
        {
            bool ret = true;
            try
            {
                //发送指令
                byte[] bSend = new byte[1];
                // Replaced by NetReceive's out parameter on each read; the initial buffer is never
                // read.
                byte[] bRecv = new byte[2048];
                byte[] xmlRecv;

                // Starts from the caller's current percentage, so it is what gets reported until a
                // PercentComplete value arrives.
                int nProgress = 0;
                if (progress != null)
                {
                    nProgress = progress.ProgressPercentage;
                }
                bSend = CreateDelOneApp(strAppID);
                // The send result is overwritten by the first receive, so the receive loop alone
                // decides the outcome.
                ret = InstallationProxyServices.NetSend(bSend);
                while (true)
                {
                    // Each reply is converted to XML text with newlines, tabs and spaces removed,
                    // so tag sequences such as strhead can be matched no matter how the XML was
                    // indented.
                    ret = InstallationProxyServices.NetReceive(out bRecv);
                    if (ret)
                    {
                        PListHelper.Plist2XML(bRecv, out xmlRecv);
                        string strRecv = Encoding.UTF8.GetString(xmlRecv).Replace("\n", "").Replace("\t","").Replace(" ","");

                        // PercentComplete must be tested before Complete, because "Complete" also
                        // occurs inside "PercentComplete"; in the other order the first progress
                        // packet would end the uninstall.
                        if (strRecv.Contains("PercentComplete"))
                        {
                            const string strhead = "<key>PercentComplete</key><integer>";
                            const string strend = "</integer>";
                            string strPercent = IOSUtils.GetChildKey(strRecv, strhead, strend);
                            try
                            {
                                // An unparsable percentage is ignored and the previous value is
                                // kept.
                                nProgress = int.Parse(strPercent);
                            }
                            catch
                            {
                            }
                        }
                        else if (strRecv.Contains("Complete"))
                        {
                            // Any reply that mentions Complete but not PercentComplete ends the
                            // uninstall as a success.
                            nProgress = 100;
                            ret = true;
                            break;
                        }
                        else if (strRecv.Contains("<key>Error</key>"))
                        {
                            nProgress = 100;
                            Loger.WriteLine(strAppID + "  " + strRecv, LogerLevel.Error);
                            // MissingContainer and APIInternalError errors are counted as success,
                            // so such an app is treated as removed; any other error fails the
                            // deletion.
                            if (strRecv.Contains("MissingContainer") || strRecv.Contains("APIInternalError"))
                            {
                                ret = true;
                            }
                            else
                            {
                                ret = false;
                            }
                                
                            
                            break;
                        }
                        else
                        {
                            // A reply that matches none of the cases ends the loop with ret still
                            // true from the receive.
                            break;
                        }
                    }
                    else
                    {
                        // A failed receive ends the loop with ret false.
                        break;
                    }
                    // Reported once per progress packet. Breaks skip this, and the final report is
                    // made below.
                    if (progress != null)
                    {
                        progress.OnProgress(nProgress);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format("DelOneApp failed: APP ID:{0}, Error:{1}", strAppID, e.Message), LogerLevel.Error);
                ret = false;
            }

            // SyncResult and 100 are reported only when a progress object is given; UninstallApps
            // passes null and does its own reporting.
            if (ret)
            {
                if (progress != null)
                {
                    progress.SyncResult = SESyncResult.Success;
                    progress.OnProgress(100);
                }
            }
            else
            {
                if (progress != null)
                {
                    progress.SyncResult = SESyncResult.Failed;
                    progress.OnProgress(100);
                }
            }

            return ret;
        }

        /// <summary>
        /// Several ids share one value, and the last four all share the same one; ids outside the
        /// table get the GetAppSizeFromSysDic fallback.
        /// </summary>
        private void SetAppDic()
        {
            sysAppDic.Add("com.apple.mobiletimer", 1038090);
            sysAppDic.Add("com.apple.mobileme.fmip1", 5872025);
            sysAppDic.Add("com.apple.mobileme.fmf1", 11534336);
            sysAppDic.Add("com.apple.MobileAddressBook", 253952);
            sysAppDic.Add("com.apple.VoiceMemos", 487424);
            sysAppDic.Add("com.apple.tips", 753664);

            sysAppDic.Add("com.apple.compass", 188416);
            sysAppDic.Add("com.apple.calculator", 2537553);
            sysAppDic.Add("com.apple.gamecenter", 1457520);
            sysAppDic.Add("com.apple.Bridge", 2799697);
            sysAppDic.Add("com.apple.podcasts", 10380902);
            sysAppDic.Add("com.apple.facetime", 2799697);

            sysAppDic.Add("com.apple.MobileSMS", 479232);
            sysAppDic.Add("com.apple.mobilecal", 1237319);
            sysAppDic.Add("com.apple.mobileslideshow", 503808);
            sysAppDic.Add("com.apple.camera", 249856);
            sysAppDic.Add("com.apple.weather", 25899827);
            sysAppDic.Add("com.apple.Maps", 7769948);
            sysAppDic.Add("com.apple.videos", 1048576);
            sysAppDic.Add("com.apple.stocks", 663552);
            sysAppDic.Add("com.apple.reminders", 1048576);
            sysAppDic.Add("com.apple.mobilenotes", 7161774);
            sysAppDic.Add("com.apple.Passbook", 225280);
            sysAppDic.Add("com.apple.MobileStore", 487424);
            sysAppDic.Add("com.apple.Health", 1572864);
            sysAppDic.Add("com.apple.iBooks", 49073356);
            sysAppDic.Add("com.apple.AppStore", 1142947);
            sysAppDic.Add("com.apple.Preferences", 9667870);
            sysAppDic.Add("com.apple.mobilesafari", 4771020);
            sysAppDic.Add("com.apple.mobilephone", 2705326);
            sysAppDic.Add("com.apple.mobilemail", 2485125);
            sysAppDic.Add("com.apple.Music", 638976);
            sysAppDic.Add("com.apple.Photo-Booth", 503808);

            sysAppDic.Add("com.teiron.pphelperns", 28626124);
            sysAppDic.Add("com.apple.newsstand", 28626124);
            sysAppDic.Add("com.apple.news", 28626124);
            sysAppDic.Add("com.apple.Fitness", 28626124);
        }

        private long GetAppSizeFromSysDic(string id)
        {
            if (sysAppDic.ContainsKey(id))
            {
                return sysAppDic[id];
            }
            // Fallback for ids missing from the table; it equals the com.apple.mobilemail entry.
            return 2485125;
        }

        //解析返回数据
        private List<AppItemInfo> AnalyseRecvInstallPlist(NSPropertyList plist, AppUser nType)
        {
            List<AppItemInfo> ret = new List<AppItemInfo>();
            ret.Clear();

            // A packet without a CurrentList array, such as the final status packet, yields an
            // empty list.
            if (plist.ContentDict.Count > 0 && plist.ContentDict.ContainsKey("CurrentList") && plist.ContentDict["CurrentList"] is NSArray)
            {
                NSArray appArray = plist.ContentDict["CurrentList"] as NSArray;
                for (int i = 0; i < appArray.Count; i++)
                {
                    if (appArray[i] is NSDictionary)
                    {
                        NSDictionary dic = appArray[i] as NSDictionary;
                        AppItemInfo appitem = GetAppFromRecvInstall(dic);
                        // Entries without a bundle identifier are dropped.
                        if (!String.IsNullOrEmpty(appitem.Identifier))
                        {

                            // With Any, each item is classified by AppManger.IsiPhoneSystemApp.
                            // With User or System, every item is simply labelled with the
                            // requested type.
                            if (nType == AppUser.Any)
                            {
                                if (AppManger.IsiPhoneSystemApp(appitem.Identifier))
                                {
                                    appitem.Type = AppUser.System;
                                    // Only system apps with a reported size of zero or less take
                                    // the table value; user apps keep their reported size, which
                                    // stays 0 when absent.
                                    if (appitem.AppSize <= 0)
                                    {
                                        appitem.AppSize = GetAppSizeFromSysDic(appitem.Identifier);
                                    }
                                }
                                else
                                {
                                    appitem.Type = AppUser.User;
                                }
                            }
                            else
                            {
                                appitem.Type = nType;
                            }
                            ret.Add(appitem);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 解析plist列表
        /// </summary>
        /// <param name="dic">InstallationProxyServices返回的应用字典</param>
        /// <returns></returns>
        private AppItemInfo GetAppFromRecvInstall(NSDictionary dic)
        {
            // Missing keys leave fields at their defaults, and "as string" yields null for values
            // that are not strings.
            AppItemInfo info = new AppItemInfo();
            if (dic.ContainsKey("CFBundleDisplayName"))
            {
                info.DisplayName = dic["CFBundleDisplayName"] as string;
            }
            if (dic.ContainsKey("CFBundleIdentifier"))
            {
                info.Identifier = dic["CFBundleIdentifier"] as string;
            }
            if (dic.ContainsKey("CFBundleVersion"))
            {
                info.Version = dic["CFBundleVersion"] as string;
            }
            if (dic.ContainsKey("DynamicDiskUsage"))
            {
                long size = 0L;
                // Parsed from the value's text form, so any integer-like plist value is accepted;
                // text that does not parse leaves the size at its default.
                if (long.TryParse(dic["DynamicDiskUsage"].ToString(), out size))
                {
                    info.DataSize = size;
                }
                
            }
            if (dic.ContainsKey("StaticDiskUsage"))
            {
                long size = 0L;
                if (long.TryParse(dic["StaticDiskUsage"].ToString(), out size))
                {
                    info.AppSize = size;
                }
            }
            if (dic.ContainsKey("Path"))
            {
                info.Path = dic["Path"] as string;
            }

            return info;
        }

        /// <summary>
        /// 创建XML
        /// </summary>
        /// <param name="nType"></param>
        /// <returns></returns>
        private byte[] CreateSendXml(AppUser nType)
        {
            // Enum values not handled by the switch fall back to "User".
            string ap = "User";
            switch (nType)
            {
                case AppUser.User:
                    ap = "User";
                    break;
                case AppUser.System:
                    ap = "System";
                    break;
                case AppUser.Any:
                    ap = "Any";
                    break;
            }
            // ReturnAttributes limits each returned app dictionary to these keys, which are what
            // GetAppFromRecvInstall reads.
            NSArray attrs = new NSArray();
            attrs.Add("CFBundleIdentifier");
            attrs.Add("CFBundleDisplayName");
            attrs.Add("Path");
            attrs.Add("DynamicDiskUsage");
            attrs.Add("StaticDiskUsage");
            attrs.Add("CFBundleShortVersionString");
            attrs.Add("CFBundleVersion");


            NSDictionary clientOptions = new NSDictionary();
            clientOptions.Add("ApplicationType", ap);
            clientOptions.Add("ReturnAttributes", attrs);
            // Browse request; the reply packets are consumed by the receive loop in GetApps.
            NSDictionary request = new NSDictionary
            {
                {"ClientOptions",clientOptions},
                {"Command","Browse"}
            };


            return PListHelper.ToPlist(request);
        }


        /// <summary>
        /// 创建删除指定app的命令
        /// </summary>
        /// <param name="strAppID"></param>
        /// <returns></returns>
        private byte[] CreateDelOneApp(string strAppID)
        {
            // Uninstall request for one bundle id; DelOneApp reads its progress, completion and
            // error replies.
            NSDictionary request = new NSDictionary
            {
                { "ApplicationIdentifier", strAppID},
                {"Command","Uninstall"}
            };

            return PListHelper.ToPlist(request);
        }

        /// <summary>
        /// 启动InstallationProxy
        /// </summary>
        /// <returns></returns>
        public bool StartInstallationProxyServices()
        {
            bool ret = true;

            try
            {
                //创建安装代理服务
                string serviceName = "com.apple.mobile.installation_proxy";

                // The session must be open before the service can be created on the device handle;
                // on failure no service object is made.
                ret = iphonedev.StartSession();
                if (!ret)
                {
                    Loger.WriteLine("StartInstallationProxyServices StartSession failed!", LogerLevel.Error);
                }
                else
                {
                    // Assigned before Create, so a failed create still leaves an object that
                    // StopInstallationProxyServices disposes.
                    InstallationProxyServices = new Service(iphonedev.deviceHandle);
                    ret = InstallationProxyServices.Create(serviceName);
                    if (!ret)
                    {
                        Loger.WriteLine("StartInstallationProxyServices Create service failed", LogerLevel.Error);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartInstallationProxyServices failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 停止InstallationProxyServices
        /// </summary>
        /// <returns></returns>
        public bool StopInstallationProxyServices()
        {
            // Can be called when nothing is open: the null check skips disposal, the session is
            // stopped regardless, and the result is true in every case.
            if (InstallationProxyServices != null)
            {
                InstallationProxyServices.Dispose();
                InstallationProxyServices = null;
            }

            this.iphonedev.StopSession();

            return true;
        }

    }
}
