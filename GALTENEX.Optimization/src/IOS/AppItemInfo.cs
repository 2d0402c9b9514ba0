/*
 * Holds the data for one app entry as a mutable record implementing IAppItem: name, identifier,
 * path, icon, last use time, sizes, version and install time, plus a Type field. The constructor
 * sets the strings to empty and the sizes to zero, so those members start non-null and usable.
 */
using System;
using System.Drawing;

namespace GALTENEX.Optimization.IOS
{
    public class AppItemInfo : IAppItem
    {
        /// <summary>
        /// Unlike the other members, this is a public field rather than a property.
        /// </summary>
        public AppUser Type;
        /// <summary>
        /// 程序名称
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// 程序标识
        /// </summary>
        public string Identifier
        {
            get;
            set;
        }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// 图标
        /// </summary>
        public System.Drawing.Bitmap Icon
        {
            get;
            set;
        }

        /// <summary>
        /// 上次操作时间
        /// </summary>
        public DateTime LastUseTime
        {
            get;
            set;
        }

        /// <summary>
        /// 应用占用空间大小
        /// </summary>
        public long AppSize
        {
            get;
            set;
        }

        /// <summary>
        /// 文件占用空间大小
        /// </summary>
        public long DataSize
        {
            get;
            set;
        }

        /// <summary>
        /// 运行内存
        /// </summary>
        public long RunningSize
        {
            get;
            set;
        }

        /// <summary>
        /// 应用的版本
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// 安装时间
        /// </summary>
        public string InstallTime
        {
            get;
            set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AppItemInfo()
        {
            this.DisplayName = string.Empty;
            this.Identifier = string.Empty;
            this.Path = string.Empty;
            this.Type = AppUser.User;
            // default(DateTime) is DateTime.MinValue, so a time that was never set can be detected
            // by comparing against that value.
            this.LastUseTime = default(DateTime);
            this.AppSize = 0L;
            this.DataSize = 0L;
            this.Version=string.Empty;
            // Icon and RunningSize are not assigned here, so they start as null and 0.
            this.InstallTime =string.Empty;
        }
    }
}
