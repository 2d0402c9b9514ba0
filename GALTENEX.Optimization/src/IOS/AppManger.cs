/*
 * Manages the apps and top-level files on a connected iOS device, mainly to strip it down.
 * AppManger keeps user, system and mbdb app lists that GetAppList fills through
 * AppSpringboardServices. DelAllApps works in a fixed order: it clears the AFC root except for
 * protected entries, removes download and staging folders, then uninstalls every user app through
 * AppInstallationProxy while reporting progress. Further helpers delete leftover app folders
 * through an AFC2 file system, skipping any path that matches a list of system bundle names.
 * IsiPhoneSystemApp decides by bundle id which apps the installation proxy listing marks as system
 * apps. AppFile is a plain record pairing a name with its file and clean type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Serialization;
using WUL.Localization;


namespace GALTENEX.Optimization.IOS
{
    //删除文件夹信息
    public class AppFile
    {
        /// <summary>
        /// Filepath is set by neither constructor, so it stays null until assigned.
        /// </summary>
        public string Filename;
        public string Filepath;
        public FileType Filetype;
        public CleanType Cleantype;
        //构造
        public AppFile(string name, FileType type, CleanType ctype)
        {
            Cleantype = ctype;
            Filename = name;
            Filetype = type;
        }

        /// <summary>
        /// 构造
        /// </summary>
        public AppFile()
        {
            // Defaults describe a folder of clean type AppNeed with an empty name.
            Filename = string.Empty;
            Filetype = FileType.Folder;
            Cleantype = CleanType.AppNeed;
        }
    }

    class AppManger
    {
        public static bool bOpenService = false;
        private const int WaitTime = 180 * 1000; //DrmBackup过程最大等待时间180s

        private SmartDevice iphonedev;

        /// <summary>
        /// Created empty here and refilled by GetAppList. DelUserApp uninstalls from userapplist,
        /// so GetAppList must run before DelAllApps or no app is uninstalled.
        /// </summary>
        private List<AppItemInfo> userapplist;
        private List<AppItemInfo> sysapplist;
        private List<AppItemInfo> Systemapplist;
        private List<AppItemInfo> mbdbapplist;
        /// <summary>
        /// AFC2 file system, created lazily by DelFileFromDir and replaced on each DelPxlAndDebApp
        /// call.
        /// </summary>
        SmartFileSystem fs_afc2;

        //App管理功能
        private AppSpringboardServices appSpringboard;
        private AppInstallationProxy appInstall;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dev">获取到的设备信息</param>
        public AppManger(SmartDevice dev)
        {
            this.iphonedev = dev;
            userapplist = new List<AppItemInfo>();
            sysapplist = new List<AppItemInfo>();
            mbdbapplist = new List<AppItemInfo>();

            //应用管理接口
            appSpringboard = new AppSpringboardServices(dev);
            // Both services work on the same device object, so their sessions are opened and
            // closed on that one device.
            appInstall = new AppInstallationProxy(dev);

        }

        /// <summary>
        /// 停止当前正在执行的操作
        /// </summary>
        public bool SetCancle()
        {
            // Stops both services so that a listing or uninstall running in either one ends.
            AppInstall.Stop();
            AppSpringboard.Stop();
            return true;
        }

        #region APP管理功能

        /// <summary>
        /// 获取手机应用列表
        /// </summary>
        /// <returns></returns>
        public bool GetAppList(bool bGetSize = false)
        {   
            // Cleared first, so entries from an earlier call are not kept alongside the new ones.
            userapplist.Clear();
            sysapplist.Clear();
            mbdbapplist.Clear();
            return AppSpringboard.GetAppBySpritBoardService(ref userapplist, ref sysapplist, ref mbdbapplist);
        }

        /// <summary>
        /// 删除iphone上除了Frim应用之外的所有应用，并且删除所有的下载文件
        /// </summary>
        /// <returns></returns>
        public bool DelAllApps(ISEProgress progress)
        {
            bool ret = true;

            try
            {
                int uninstallProgress = 0;
                // File cleanup runs before the uninstall, and neither step affects ret:
                // DelOtherFiles returns nothing and the result of DelAllDownAndInstallFailed is
                // ignored.
                DelOtherFiles();
                DelAllDownAndInstallFailed();
                if (userapplist.Count > 0)
                {
                    // On jailbroken devices the uninstall stage ends at 80 percent, otherwise at
                    // 100; UninstallApps spreads its steps up to that value.
                    if (!iphonedev.Jailbreaked)
                    {
                        uninstallProgress = 100;
                    }
                    else
                    {
                        uninstallProgress = 80;
                    }

                    //卸载第三方应用
                    ret = DelUserApp(progress, uninstallProgress);
                }

                if (ret)
                {
                    if (progress != null)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }
                }
                else
                {
                    if (progress != null)
                    {
                        progress.SyncResult = SESyncResult.Failed;
                    }
                }
                // The final 100 is reported after both success and failure, but not when an
                // exception reaches the catch below.
                if (progress != null)
                {
                    progress.OnProgress(100);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelAllApps faied: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        //卸载所有非系统应用
        private bool DelUserApp(ISEProgress progress, int nProgress)
        {
            // With an empty user list nothing is uninstalled, the result stays true and progress
            // jumps straight to nProgress.
            bool ret = true;

            if (userapplist.Count > 0)
            {
                ret = this.AppInstall.UninstallApps(this.userapplist.ToArray(), progress, nProgress);
            }

            progress.OnProgress(nProgress);

            return ret;
        }

        //del right of this phone,this contain download fail,download canceled of this phone
        private bool DelAllDownAndInstallFailed()
        {
            bool ret = true;

            try
            {
                // Fixed top-level folders are removed one after another; ret is overwritten each
                // time, so only the last deletion decides the result.
                string pathDown = "/CommPlatform";
                ret = iphonedev.FileSystem.DeleteDirectory(pathDown, false);

                pathDown = string.Empty;
                pathDown = "/MyDocuments";
                ret = iphonedev.FileSystem.DeleteDirectory(pathDown, false);

                pathDown = string.Empty;
                pathDown = "/PandaSpace";
                ret = iphonedev.FileSystem.DeleteDirectory(pathDown, false);


                pathDown = string.Empty;
                pathDown = "/jb-install";
                ret = iphonedev.FileSystem.DeleteDirectory(pathDown, false);

                string pathDownloads = "/Downloads";
                ret = iphonedev.FileSystem.DeleteDirectory(pathDownloads, false);
                // /Downloads and /PublicStaging are recreated if the deletion removed them, so
                // both exist empty afterwards.
                if (!iphonedev.FileSystem.DirectoryExists(pathDownloads))
                {
                    iphonedev.FileSystem.CreateDirectory(pathDownloads);
                }

                pathDown = "/PublicStaging";
                ret = iphonedev.FileSystem.DeleteDirectory(pathDown, false);
                if (!iphonedev.FileSystem.DirectoryExists(pathDown))
                {
                    iphonedev.FileSystem.CreateDirectory(pathDown);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelAllDown failed: " + e.Message, LogerLevel.Error);
            }
            return ret;
        }

        /// <summary>
        /// 判断应用是否是系统应用
        /// </summary>
        /// <param name="apppath"></param>
        /// <returns></returns>
        private bool IsSysAppPath(string apppath)
        {
            // Matched by substring, so any path that contains one of these names anywhere counts.
            // Example: "/Applications/MobileSafari.app" contains "MobileSafari.app" and returns
            // true.
            String[] sysapps = new String[]
            {
                "Copilot.app",//助手
                "DemoApp.app",//Restore Demo
                "Camera.app",//照像
                "MobileMail.app",//邮件
                "WebSheet.app",//WebSheet
                "AdSheet.app",//AdSheet
                "AppStore.app",//AppStore         
                "FieldTest.app",//FieldTest
                "Preferences.app",//Setting
                "SocialUIService.app",//SocialUIService
                "iOS Diagnostics.app",//iOS诊断
                "Contacts.app",//通讯录
                "GameCenterUIService.app",//GameCenterUIService
                "MobileTimer.app",//时钟 	
                "Music.app",//iPod
                "MobilePhone.app",//Phone
                "MobileSMS.app",//短信
                "Stocks.app",//股市
                "Web.app",//Web 
                "Reminders.app",// 提醒        
                "iAdOptOut.app",//iAdOptOut
                "WebContentAnalysisUI.app",//WebContentAnalysisUI
                "DDActionsService.app",//DDActionsService
                "SiriViewService.app",//SiriViewService
                "WebViewService.app",//WebViewService
                "Weather.app",//天气
                "MessagesViewService.app",//短信服务
		        "Maps.app",//地图
		        "FacebookAccountMigrationDialog.app",//FacebookAccountMigrationDialog
		        "TrustMe.app",//TrustMe
		        "Videos.app",//视频	
		        "MobileSlideShow.app",//照片
		        "Setup.app",//Setup
		        "Passbook.app",//钱包
		        "FaceTime.app",//Face Time
		        "VoiceMemos.app",//语音备忘	
		        "MobileCal.app",//日历	
		        "MailCompositionService.app",//MailCompositionService
		        "Compass.app",//指南针
		        "CompassCalibrationViewService.app",//CompassCalibrationViewService
		        "Game Center~iphone.app",//Game Center
		        "MobileNotes.app",//备忘
		        "MusicUIService.app",//MusicUIService
		        "Nike.app",//Nike
		        "PassbookUIService.app",//PassbookUIService
		        "AACredentialRecoveryDialog.app",//AACredentialRecoveryDialog
		        "Calculator.app",//计算器
		        "PrintStatus.app",//PrintStatus
		        "StoreKitUIService.app",//StoreKitUIService
		        "MobileSafari.app",//Safari
		        "quicklookd.app",//quicklookd
                "MobileStore.app",//应用商店
                "com.apple.Bridge"
            };

            bool ret = false;
            // A null or empty path is reported as not a system app path.
            if (!string.IsNullOrEmpty(apppath))
            {
                foreach (string app in sysapps)
                {
                    if (apppath.Contains(app))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        //删除指定目录下的文件
        private bool DelFileFromDir(string Dir)
        {
            bool ret = true;

            try
            {
                // Created on first use and reused by later calls.
                if (fs_afc2 == null)
                {
                    fs_afc2 = new SmartFileSystem(iphonedev, AFCTYPE.AFC2);
                }
                // System app paths are skipped and still reported as success, because ret stays
                // true.
                if (!IsSysAppPath(Dir) && fs_afc2 != null)
                {
                    ret = fs_afc2.DeleteDirectory(Dir, false);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelFileFromDir failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }

            return ret;
        }

        //删除pxl和Deb两类型应用的残留文件
        private bool DelPxlAndDebApp()
        {
            bool ret = true;
            int nCount = 0;
            try
            {
                // A new AFC2 file system replaces any earlier one on every call.
                fs_afc2 = new SmartFileSystem(iphonedev, AFCTYPE.AFC2);
                if (Systemapplist.Count > 0)
                {
                    foreach (AppItemInfo info in Systemapplist.ToArray())
                    {

                        // Only items typed System that have a path are deleted; ret keeps the last
                        // such result, and the results of the fixed folders below are ignored.
                        if (!string.IsNullOrEmpty(info.Path) && info.Type == AppUser.System)
                        {
                            nCount ++;
                            ret = DelFileFromDir(info.Path);
                        }
                    }
                    //var/mobile/Packages
                    string dir1 = "/var/mobile/Packages";
                    string dir2 = "/var/mobile/Documents";
                    string dir3 = "/Applications/360safe.app";
                    string dir4 = "/var/mobile/Library/360safe";
                    string dir5 = " /Applications/PandaSpace.app";

                    // These fixed leftovers are deleted only when Systemapplist has entries.
                    DelFileFromDir(dir1);
                    DelFileFromDir(dir2);
                    DelFileFromDir(dir3);
                    DelFileFromDir(dir4);
                    DelFileFromDir(dir5);
                    DelFileFromDir("/91"); ;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelFileFromDir Cydia, 360 and so on failed: " + e.Message, LogerLevel.Error);
            }

            return ret;
        }

        private void DelOtherFiles()
        {
            try
            {
                // Uses plain AFC rather than AFC2, so it works on the same root that
                // DelAllDownAndInstallFailed uses.
                SmartFileSystem sfs = new SmartFileSystem(iphonedev, AFCTYPE.AFC);

                string[] exceptFile = new string[]
                {
                        "/com.apple.itdbprep.postprocess.lock",//苹果锁，删除会报错
                        "/com.apple.itunes.lock_sync"
                };

                string[] exceptDir = new string[]
                {
                        "/AirFair",//影响第三方jb
                        "/Airlock",//影响第三方jb
                        "/ApplicationArchives",//资源库，重启使会自动创建，删除后可能出现恢复出厂设置没有文件
                        "/DCIM",
                        "/Downloads",
                        "/PhotoData",
                        "/Photos",
                        "/PhotoStreamsData",
                        "/PublicStaging",//下载过程产生
                        "/Purchases",//与Downloads及PublicStaging有依赖关系
                        "/Radio",//影响第三方jb
                        "/Recordings",
                        "/Safari",//影响第三方jb
                        "/HighlandPark",//影响第三方jb
                        "/Podcasts"
                };

                // Every top-level folder not named in exceptDir is deleted. The inner loop sets
                // needDelete to true and clears it only on a case-insensitive match of the whole
                // entry, so "/dcim" is kept while "/Books" would be deleted.
                string[] dirs = sfs.GetDirectories("/");
                bool needDelete = false;
                foreach (string s in dirs)
                {
                    needDelete = false;
                    foreach (string exceptPath in exceptDir)
                    {
                        needDelete = true;
                        if (s.ToLower() == exceptPath.ToLower())
                        {
                            needDelete = false;
                            break;
                        }
                    }
                    if (needDelete)
                    {
                        sfs.DeleteDirectory(s, false);
                    }
                }

                // Top-level files follow the same rule, using exceptFile.
                string[] files = sfs.GetFiles("/");
                foreach (string s in files)
                {
                    needDelete = false;
                    foreach (string exceptPath in exceptFile)
                    {
                        needDelete = true;
                        if (s.ToLower() == exceptPath.ToLower())
                        {
                            needDelete = false;
                            break;
                        }
                    }
                    if (needDelete)
                    {
                        sfs.DeleteFile(s, false);
                    }
                }

                // Reached only when no exception occurs; otherwise the catch only logs.
                sfs.Dispose();
            }
            catch (Exception e)
            {
                Loger.WriteLine("AppManger DelOtherFiles failed: " + e.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// 判断当前AppID是不是系统App
        /// </summary>
        /// <param name="AppID"></param>
        /// <returns></returns>
        public static bool IsiPhoneSystemApp(string AppID)
        {
            bool ret = false;

            try
            {
                String[] sysapps = new String[]
                {
                    "com.apple.MobileStore",
                    "com.apple.quicklook.quicklookd",
                    "com.apple.mobilesafari",
                    "com.apple.calculator",
                    "com.apple.nike",
                    "com.apple.mobilenotes",
                    "com.apple.ios.StoreKitUIService",
                    "com.apple.gamecenter",
                    "com.apple.compass",
                    "com.apple.MailCompositionService",
                    "com.apple.mobilecal",
                    "com.apple.iphoneos.iPodOut",
                    "com.apple.VoiceMemos",
                    "com.apple.DemoApp",
                    "com.apple.camera",
                    "com.apple.mobilemail",
                    "com.apple.WebSheet",
                    "com.apple.ShoeboxUIService",
                    "com.apple.AdSheetPhone",
                    "com.apple.AppStore",
                    "com.apple.fieldtest",
                    "com.apple.Preferences",
                    "com.apple.social.remoteui.SocialUIService",
                    "com.apple.iosdiagnostics",
                    "com.apple.MobileAddressBook",
                    "com.apple.gamecenter.GameCenterUIService",
                    "com.apple.mobiletimer",
                    "com.apple.TextInput.kbd",
                    "com.apple.mobilephone",
                    "com.apple.MobileSMS",
                    "com.apple.stocks",
                    "com.apple.webapp",
                    "com.apple.Shoebox",
                    "com.apple.reminders",
                    "com.apple.iad.iAdOptOut",
                    "com.apple.datadetectors.DDActionsService",
                    "com.apple.Maps",
                    "com.apple.WebViewService",
                    "com.apple.weather",
                    "com.apple.TrustMe",
                    "com.apple.mobilesms.compose",
                    "com.apple.FacebookAccountMigrationDialog",
                    "com.apple.videos",
                    "com.apple.mobileslideshow",
                    "com.apple.purplebuddy",
                    "com.apple.Music",
                    "com.apple.Copilot",
                    "com.apple.Passbook",
                    "com.apple.facetime",
                    "com.apple.CompassCalibrationViewService",
                    "com.apple.mobileipod",
                    "com.apple.youtube",
                    "com.apple.MusicUIService",
                    "com.apple.PassbookUIService",
                    "com.apple.appleaccount.AACredentialRecoveryDialog",
                    "com.apple.uikit.PrintStatus",
                    "com.apple.uikit.PrintStatus",
                    "com.apple.mobileipod",
                    "com.apple.youtube",
		            "com.apple.AdSheet",
		            "com.apple.Web",
		            "com.apple.iAdOptOut",
		            "com.apple.WebContentAnalysisUI",
		            "com.apple.SiriViewService",
		            "com.apple.MessagesViewService",
		            "com.apple.Setup",
		            "com.apple.Photo-Booth",
		            "com.apple.PassbookUIService",
		            "com.apple.MobileReplayer",
		            "com.apple.iBooks",
		            "com.apple.Health",
		            "com.apple.podcasts",
		            "com.apple.Tap-to-Radar",
		            "com.apple.tips",
		            "com.apple.Bridge",
		            "com.saurik.Cydia",
		            "com.apple.mobileme.fmf1",
		            "com.apple.mobileme.fmip1",
		            "com.apple.Fitness",
		            "com.apple.Photo-Booth",
                    "com.teiron.pphelperns",
                    "com.apple.newsstand",
                     "com.apple.news"
                };
                // Ids that contain "<" or are shorter than 4 characters count as system apps
                // without a lookup; for example "abc" returns true.
                if (AppID.ToLower().Contains("<") || AppID.Length < 4)
                {
                    return true;
                }
                // Case-insensitive exact match, so "com.apple.MobileSafari" matches
                // "com.apple.mobilesafari"; repeated entries in the list do not change the result.
                foreach (string app in sysapps)
                {
                    if (AppID.ToLower() == app.ToLower())
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as the NullReferenceException from ToLower on a null id,
                // makes the id count as a system app.
                ret = true;
                Loger.WriteLine("IsiPhoneSystemApp failed: " + e.Message, LogerLevel.Error);
            }
            return ret;
        }

        /// <summary>
        ///改变进度条 
        /// </summary>
        /// <param name="progress"></param>
        private void ChangeProgress(ISEProgress progress, int minValue, int maxValue)
        {
            if (progress != null)
            {
                // Random.Next excludes its upper bound, so the reported value lies in [minValue,
                // maxValue); it throws when minValue is greater than maxValue.
                Random random = new Random();
                int percent = random.Next(minValue, maxValue);
                progress.OnProgress(percent);
            }
        }

        /// <summary>
        /// 用户应用
        /// </summary>
        public List<AppItemInfo> UserApps
        {
            get
            {
                // Fetches only when the list is null; an empty list is returned as is, without a
                // fetch.
                if (null == userapplist)   //若还没获取就自动获取一次
                {
                    GetAppList(false);
                }
                return userapplist;
            }
        }

        /// <summary>
        /// 系统应用
        /// </summary>
        public List<AppItemInfo> SystemApps
        {
            get
            {
                // Same lazy rule as UserApps: only a null list triggers GetAppList, which refills
                // all three lists.
                if (null == sysapplist)   //若还没获取就自动获取一次
                {
                    GetAppList(false);
                }
                return sysapplist;
            }
        }

        /// <summary>
        /// Mbdb应用
        /// </summary>
        public List<AppItemInfo> MbdbApps
        {
            get
            {
                // No lazy fetch here; the list reflects the last GetAppList call and is empty
                // before the first one.
                return mbdbapplist;
            }
        }

        /// <summary>
        /// spirit board app services
        /// </summary>
        public AppSpringboardServices AppSpringboard
        {
            get
            {
                return this.appSpringboard;
            }
        }


        /// <summary>
        /// app installation proxy
        /// </summary>
        public AppInstallationProxy AppInstall
        {
            get
            {
                return this.appInstall;
            }
        }

        #endregion


    }
}
