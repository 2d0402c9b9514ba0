/*
 * Declares the enumerations shared by the device code: file access modes, the media kind returned
 * by the mime-type lookups, and a category bit set. MediaType values are spaced as powers of two,
 * but the enum has no Flags attribute, so combinations such as Media are just extra named values.
 */
using System;
using System.Reflection;

namespace ZALRELIN.Device
{
    public enum FileStreamAccess
    {
        None,
        Read,
        ReadWrite,
        Create,
    }

    public enum MediaType
    {
        [Obfuscation]Unknown = 0x00,
        [Obfuscation]Audio = 0x01,
        [Obfuscation]Video = 0x02,
        [Obfuscation]Image = 0x04,
        [Obfuscation]App = 0x08,
        [Obfuscation]Text = 0x10,
        [Obfuscation]Book = 0x20,
        [Obfuscation]Playlist = 0x40,
        [Obfuscation]Archive = 0x80,

        /// <summary>
        /// Media equals Audio | Video (0x01 | 0x02), so a caller comparing with == against Media
        /// will not match Audio or Video alone.
        /// </summary>
        [Obfuscation]Media = 0x03,

        [Obfuscation]vCard = 0x100,
        TextFile = 0x200,
    }

    [Flags]
    public enum MediaCategoryType
    {
        [Obfuscation]Unknown = 0x000,

        /// <summary>
        /// kMobileDeviceMusicCategory
        /// </summary>
        [Obfuscation]Music = 0x001,
        /// <summary>
        /// kMobileDeviceMovieCategory
        /// </summary>
        [Obfuscation]Movie = 0x002,
        /// <summary>
        /// kMobileDevicePhotoCategory
        /// </summary>
        [Obfuscation]Photo = 0x004,
        /// <summary>
        /// CameraPhoto shares 0x004 with Photo, so the two names are the same value and ToString
        /// may report either name.
        /// </summary>
        [Obfuscation]CameraPhoto = 0x004,
        [Obfuscation]CameraVideo = 0x008,
        /// <summary>
        /// kMobileDeviceRingingCategory
        /// </summary>
        [Obfuscation]Tones = 0x010,
        /// <summary>
        /// kMobileDeviceVoiceMemoCategory
        /// </summary>
        [Obfuscation]VoiceMemos = 0x020,
        /// <summary>
        /// kMobileDevicePodcastCategory
        /// </summary>
        [Obfuscation]Podcast = 0x040,
        /// <summary>
        /// kMobileDeviceLectureCategory
        /// </summary>
        [Obfuscation]iTunesU = 0x080,
        /// <summary>
        /// kMobileDeviceIODCategory
        /// </summary>
        [Obfuscation]MusicVideo = 0x100,
        /// <summary>
        /// kMobileDeviceTVShowCategory
        /// </summary>
        [Obfuscation]TVShow = 0x200,
        /// <summary>
        /// kMobileDeviceRentCategory
        /// </summary>
        [Obfuscation]AudioBook = 0x400,
        /// <summary>
        /// kMobileDeviceHomeVideoCategory
        /// </summary>
        [Obfuscation]HomeVideos = 0x800,
        /// <summary>
        /// kMobileDeviceEBookCategory
        /// </summary>
        [Obfuscation]Book = 0x1000,
        /// <summary>
        /// kMobileDeviceDataCategory
        /// </summary>
        [Obfuscation]Data = 0x2000,
        /// <summary>
        /// kMobileDeviceKeybagCategory
        /// </summary>
        [Obfuscation]Keybag = 0x4000,

        /// <summary>
        /// Media and All are both 0xfc3, which sets the bits 0x001, 0x002 and 0x040 through 0x800.
        /// Photo, CameraVideo, Tones, VoiceMemos, Book, Data and Keybag are left out.
        /// </summary>
        [Obfuscation]Media = 0xfc3,
        [Obfuscation]All = 0xfc3,
    }
}
