using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Common
{
    public static class MimeTypes
    {
        static Dictionary<string, MediaType> mediaTypeExtensionDictionary = new Dictionary<string, MediaType>
            {
                { "ogg", MediaType.Audio },
                { "ipa", MediaType.App },
                { "apk", MediaType.App },
                { "pdf", MediaType.Book },
                { "epub", MediaType.Book },
                { "zip", MediaType.Archive },
			};

        static Dictionary<string, MediaType> mediaTypeByMimeTypeDictionary = new Dictionary<string, MediaType>
            {
                { "application/ogg", MediaType.Audio },
                { MimeTypes.iPhoneApp, MediaType.App },
                { "application/vnd.android.package-archive", MediaType.App },
                { "application/pdf", MediaType.Book },
                { MimeTypes.ePubBook, MediaType.Book },
                { MimeTypes.ZipArchive, MediaType.Archive },
                { MimeTypes.SmilText, MediaType.Text },
                { "application/smi", MediaType.Text },
                { MimeTypes.vCardText, MediaType.vCard },
                { MimeTypes.AndroidvCardText, MediaType.vCard },
                { "text/x-vlocation", MediaType.vCard },
			};

        static Dictionary<string, string> mimeTypeUTI = new Dictionary<string, string>
            {
                { "image/gif", "com.compuserve.gif" },
                { "image/x-icon", "com.microsoft.ico" },
                { "image/bmp", "com.microsoft.bmp" },
                { "video/quicktime", "com.apple.quicktime-movie" },
                { MimeTypes.vCardText, "public.vcard" },
                { "text/x-vlocation", "public.vcard" },
                // http://appldnld.apple.com/iPhone4/misc/041-65309-20121026-DAE229C8-1F2E-11E2-9981-46E66393C97B/iphone-app-release-notes.pdf
                { "application/vnd.openxmlformats-officedocument.presentationml.presentation", "org.openxmlformats.presentationml.presentation" },
                // http://stackoverflow.com/questions/6879483/mime-type-of-ios-app-download-file-is-vnd-oma-dd2-xml
                { "application/x-diskcopy", "dyn.age80k5ph" },
			};

        static Dictionary<string, string> MimeTypeExtensionDictionary = new Dictionary<string, string>();

        static Dictionary<string, string> MimeTypeDictionary = new Dictionary<string, string>
            {
                { "3g2", "video/3gpp2" },
                { "3gp", "video/3gpp" },
                { "3gp2", "video/3gpp2" },
                { "3gpp", "video/3gpp" },
                { "mp4", MP4Video },
                { "mpe", "video/mpeg" },
                { "mpeg", "video/mpeg" },
                { "mpg", "video/mpeg" },
                { "avi", "video/x-msvideo" },
                { "m4u", "video/vnd.mpegurl" },
                { "mov", "video/quicktime" },
                { "mkv", "video/x-matroska" },
                { "flv", "video/x-flv" },
                { "movie", "video/x-sgi-movie" },
                { "m2t", "video/vnd.dlna.mpeg-tts" },
                { "m2ts", "video/vnd.dlna.mpeg-tts" },
                { "m2v", "video/mpeg" },
                { "mp2v", "video/mpeg" },
                { "wmv", "video/x-ms-wmv" },
                { "asf", "video/x-ms-asf" },
                { "f4v", "video/x-f4v" },

                { "mp3", MP3Audio },
                { "mp2", MP3Audio },
                { "m4a", "audio/mp4a-latm" },
                { "mpa", MP3Audio },
                { "m4b", "audio/x-m4b" },
                { "m4p", "audio/x-m4p" },
                { "m4r", "audio/x-m4r" },
                { "mpga", MP3Audio },
                { "aac", "audio/aac" },
                { "ac3", "audio/ac3" },
                { "aif", "audio/x-aiff" },
                { "aifc", "audio/x-aiff" },
                { "aiff", "audio/x-aiff" },
                { "au", "audio/basic" },
                { "ra", "audio/x-pn-realaudio" },
                { "ram", "audio/x-pn-realaudio" },
                { "wav", "audio/x-wav" },
                { "wma", "audio/x-ms-wma" },
                { "snd", "audio/basic" },
                { "mid", "audio/midi" },
                { "midi", "audio/midi" },
                { "mka", "audio/x-matroska" },
                { "flac", "audio/x-flac" },
                { "amr", "audio/amr" },
                { "ogg", "application/ogg" },

                { "bmp", "image/bmp" },
                { "gif", "image/gif" },
                { "jp2", "image/jp2" },
                { "jpeg", JPEGImage },
                { "jpg", JPEGImage },
                { "jpe", JPEGImage },
                { "png", PNGImage },
                { "tif", "image/tiff" },
                { "tiff", "image/tiff" },
                { "ico", "image/x-icon" },
                { "pic", "image/pict" },
                { "pict", "image/pict" },
                { "wbmp", "image/vnd.wap.wbmp" },

                { "txt", PlainText },
                { "htm", "text/html" },
                { "html", "text/html" },
                { "xml", "text/xml" },
                { "vcf", MimeTypes.vCardText },
                { "rtf", "text/rtf" },
                { "smi", SmilText },
                { "smil", SmilText },

                { "ipa", iPhoneApp },
                { "apk", "application/vnd.android.package-archive" },
                { "pdf", "application/pdf" },
                { "epub", ePubBook },
                { "zip", ZipArchive },
            };

        public const string PlainText = "text/plain";
        public const string MP4Video = "video/mp4";
        public const string MP3Audio = "audio/mpeg";
        public const string JPEGImage = "image/jpeg";
        public const string PNGImage = "image/png";
        public const string vCardText = "text/vcard";
        public const string AndroidvCardText = "text/x-vcard";
        public const string ePubBook = "application/epub+zip";
        public const string ZipArchive = "application/zip";
        public const string iPhoneApp = "application/iphone";
        public const string SmilText = "application/smil";
        public const string OctetStream = "application/octet-stream";

        static MimeTypes()
        {
            foreach (var item in MimeTypeDictionary)
            {
                if (!MimeTypeExtensionDictionary.ContainsKey(item.Value))
                {
                    MimeTypeExtensionDictionary.Add(item.Value, item.Key);
                }
            }
        }

        #region MimeType
        public static MediaType MediaTypeByFileName(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                string extension = System.IO.Path.GetExtension(fileName);
                return MediaTypeByExtension(extension);
            }

            return MediaType.Unknown;
        }

        public static string MimeTypeByFileName(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                string extension = System.IO.Path.GetExtension(fileName);
                return MimeTypeByExtension(extension);
            }

            return string.Empty;
        }

        // WARNING: extension contains dot .
        public static string MimeTypeByExtension(string extension)
        {
            string mimeType = string.Empty;

            if (!string.IsNullOrEmpty(extension))
            {
                var fixedExtension = extension.Trim().TrimStart('.').ToLower();

                MimeTypeDictionary.TryGetValue(fixedExtension, out mimeType);
            }

            return mimeType ?? string.Empty;
        }

        public static string ExtensionByMimeType(string mimeType)
        {
            string extension = string.Empty;

            MimeTypeExtensionDictionary.TryGetValue(mimeType, out extension);

            return extension ?? string.Empty;
        }

        public static MediaType MediaTypeByMimeType(string mimeType)
        {
            MediaType result = MediaType.Unknown;

            if (mimeType != null)
            {
                mimeType = mimeType.ToLower();

                if (mediaTypeByMimeTypeDictionary.TryGetValue(mimeType, out result))
                {
                    return result;
                }

                string[] arr = mimeType.Split('/');
                if (arr.Length == 2)
                {
                    switch (arr[0])
                    {
                        case "image":
                            result = MediaType.Image;
                            break;
                        case "video":
                            result = MediaType.Video;
                            break;
                        case "audio":
                            result = MediaType.Audio;
                            break;
                        case "vcard":
                            result = MediaType.vCard;
                            break;
                        case "application":
                            result = MediaType.App;
                            break;
                        case "text":
                            switch (mimeType)
                            {
                                case MimeTypes.PlainText:
                                    result = MediaType.Text;
                                    break;
                                case MimeTypes.vCardText:
                                    result = MediaType.vCard;
                                    break;
                                default:
                                    result = MediaType.TextFile;
                                    break;
                            }
                            break;
                        default:
                            result = MediaType.Unknown;
                            break;
                    }
                }
            }

            return result;
        }

        public static string MimeTypeByMediaType(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Image:
                    return MimeTypes.PNGImage;

                case MediaType.Audio:
                    return MimeTypes.MP3Audio;

                case MediaType.Video:
                    return MimeTypes.MP4Video;

                case MediaType.App:
                    return MimeTypes.iPhoneApp;

                case MediaType.Text:
                    return MimeTypes.PlainText;

                case MediaType.Book:
                    return MimeTypes.ePubBook;

                case MediaType.Archive:
                    return MimeTypes.ZipArchive;

                case MediaType.Unknown:
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region MediaType
        // WARNING: extension contains dot .
        public static MediaType MediaTypeByExtension(string extension)
        {
            var mediaType = MediaTypeByExtensionDict(extension);
            if (mediaType == MediaType.Unknown)
            {
                var mimeType = MimeTypeByExtension(extension);
                mediaType = MediaTypeByMimeType(mimeType);
            }

            return mediaType;
        }

        private static MediaType MediaTypeByExtensionDict(string extension)
        {
            MediaType result = MediaType.Unknown;

            if (!string.IsNullOrEmpty(extension))
            {
                var fixedExtension = extension.Trim().TrimStart('.').ToLower();
                mediaTypeExtensionDictionary.TryGetValue(fixedExtension, out result);
            }

            return result;
        }
        #endregion

        /*
		PUBLIC (MOST COMMON)
			public.folder (used mostly by Dropbox app)
			public.plain-text
			public.png
			public.jpeg
			public.gif
			public.zip-archive
			public.source-code
		PRIVATE
			com.adobe.pdf
			com.apple.quicktime-movie
			com.microsoft.word.doc
			com.microsoft.excel.xls
			com.microsoft.powerpoint.ppt
			com.microsoft.waveform-audio
			com.microsoft.advanced-systems-format
			com.microsoft.windows-media-wmp (Windows Media Player .wmp files)
			com.microsoft.windows-media-wmv (Windows Media Video .wmv files)
			com.microsoft.windows-media-wma (Windows Media Audio .wma files)
			com.microsoft.bmp
			com.microsoft.ico
			com.sun.java-archive
			com.wavemetrics.igor-binary-wave
			com.wavemetrics.igor-packed-experiment-file
		NON PRIVATE NON PUBLIC
			org.7-zip.7-zip-archive
			org.oasis-open.opendocument.text
			org.oasis-open.opendocument.spreadsheet
			org.oasis-open.opendocument.presentation
			org.apache.tar-archive
			org.openxmlformats.wordprocessingml.document
			org.openxmlformats.spreadsheetml.sheet
			org.openxmlformats.presentationml.presentation
			org.xmlsoft.libxml2
			org.xmlsoft.libxslt
			org.ietf.rfc-822
			org.ietf.rfc-2822
			org.gnu.gnu-zip-archive
			org.gnu.gnu-zip-tar-archive
			org.gnu.gnu-tar-archive
			mil.nga.gars
			crossing.bundle
			transcode.bundle
			public.url
			public.jpeg-2000
		 */
        public static string UTIByMimeType(string mimeType)
        {
            var uti = string.Empty;
            if (!string.IsNullOrEmpty(mimeType))
            {
                mimeType = mimeType.ToLower();
                if (!mimeTypeUTI.TryGetValue(mimeType, out uti))
                {
                    // http://www.iana.org/assignments/media-types/media-types.xml
                    var extension = MimeTypes.ExtensionByMimeType(mimeType);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        uti = string.Format("public.{0}", extension);
                    }
                }
            }
            return uti;
        }

        // WARNING: extension contains dot .
        public static string UTIByExtension(string extension)
        {
            //kUTTypeItem	public.item	UTI may be file, directory, symlink, socket, a mounted volume or package
            //kUTTypeContent	public.content	UTI may contain document or data content
            //kUTTypeCompositeContent	public.composite-content	UTI contains content of other content types
            //kUTTypeMessage	public.message	UTI is a message
            //kUTTypeContact	public.contact	UTI is a person
            //kUTTypeArchive	public.archive	UTI is an archive
            //kUTTypeDiskImage	public.disk-image	UTI is a disk image
            //kUTTypeData	public.data	UTI is general data
            //kUTTypeDirectory	public.directory	UTI is a directory
            //kUTTypeResolvable	public.resolvable	UTI is an alias or symlink
            //kUTTypeSymLink	public.symlink	UTI is a symlink
            //kUTTypeExecutable	public.executable	UTI is an executable
            //kUTTypeMountPoint	public.mount-point	UTI is a mounted volume
            //kUTTypeImage	public.image	UTI contains image data
            //kUTTypeJPEG	public.jpeg	UTI is JPEG data
            //kUTTypeJPEG2000	public.jpeg-2000	UTI is JPEG2000 data
            //kUTTypeTIFF	public.tiff	UTI is TIFF data
            //kUTTypePICT	com.apple.pict	UTI is Apple PICT data
            //kUTTypeGIF	com.compuserve.gif	UTI is GIF data
            //kUTTypePNG	public.png	UTI is PNG data
            //kUTTypeQuickTimeImage	com.apple.quicktime-image	UTI is QuickTime image data
            //kUTTypeAppleICNS	com.apple.icns	UTI is icon data
            //kUTTypeBMP	com.microsoft.bmp	UTI is bitmap data
            //kUTTypeICO	com.microsoft.ico	UTI is icon data
            //kUTTypeRawImage	public.camera-raw-image	UTI is raw camera image data
            //kUTTypeScalableVectorGraphics	public.svg-image	UTI is SVG data
            //kUTTypeLivePhoto	com.apple.live-photo	UTI is Live Photo data
            //kUTTypeMovie	public.movie	UTI is movie data
            //kUTTypeVideo	public.video	UTI is video data
            //kUTTypeAudiovisualContent	public.audiovisual-content	UTI contains audiovisual content
            //kUTType3DContent	public.3d-content	UTI is 3D data
            //kUTTypeQuickTimeMovie	com.apple.quicktime-movie	UTI is a QuickTime movie
            //kUTTypeMPEG	public.mpeg	UTI is MPEG1 or 2 data
            //kUTTypeMPEG2Video	public.mpeg-2-video	UTI is MPEG2 video data
            //kUTTypeMPEG2TransportStream	public.mpeg-2-transport-stream	UTI is an MPEG-2 transport stream
            //kUTTypeMP3	public.mp3	UTI is MP3 data
            //kUTTypeMPEG4	public.mpeg-4	UTI is MPEG4 data
            //kUTTypeMPEG4Audio	public.mpeg-4-audio	UTI is MPEG-4 audio (.m4a) data
            //kUTTypeAppleProtectedMPEG4Audio	com.apple.protected-mpeg-4-audio	UTI is iTunes protected MPEG-4 audio
            //kUTTypeAppleProtectedMPEG4Video	com.apple.protected-mpeg-4-video	UTI is iTunes protected MPEG-4 video
            //kUTTypeAVIMovie	public.avi	UTI is AVI data
            //kUTTypeAudio	public.audio	UTI is an audio file
            //kUTTypeWaveformAudio	com.microsoft.waveform-audio	UTI is Waveform-audio File Format data
            //kUTTypeMIDIAudio	public.midi-audio	UTI is MIDI audio data
            //kUTTypeAppleProtectedAudio	com.apple.protected-audio	UTI is iTunes protected-audio data
            //kUTTypeMP3Audio	public.mp3	UTI is MPEG audio (.mp3) data
            //kUTTypeMPEG4Audio	public.mpeg-4-audio	UTI is MPEG-4 audio (.m4a) data
            //kUTTypeAppleProtectedMPEG4Audio	com.apple.protected-mpeg-4-audio	UTI is iTunes protected MPEG-4 audio
            //kUTTypeContainer	public.container	UTI is a container
            //kUTTypeAppleProtectedMPEG4Container	com.apple.protected-mpeg-4-container	UTI is iTunes protected MPEG-4 container
            //kUTTypeQuickTimeAudio	com.apple.quicktime-audio	UTI is a QuickTime movie with only audio
            //kUTTypeAudioInterchangeFileFormat	public.aiff-audio	UTI is AIFF data
            //kUTTypePlainText	public.plain-text	UTI is plain text data
            //kUTTypeUTF8PlainText	public.utf8-plain-text	UTI is UTF-8 encoded text data
            //kUTTypeUTF16ExternalPlainText	public.utf16-external-plain-text	UTI is UTF-16 external text data
            //kUTTypeUTF16PlainText	public.utf16-plain-text	UTI is UTF-16 text data
            //kUTTypeDelimitedText	public.delimited-values-text	UTI is a delimited character-separated text file
            //kUTTypeCommaSeparatedText	public.comma-separated-values-text	UTI is a comma-separated text file
            //kUTTypeTabSeparatedText	public.tab-separated-values-text	UTI is a tab-separated text file
            //kUTTypeUTF8TabSeparatedText	public.utf8-tab-separated-values-text	UTI is a UTF-8 tab-separated text file
            //kUTTypeRTF	public.rtf	UTI is rich text format (RTF) data
            //kUTTypeHTML	public.html	UTI is HTML data
            //kUTTypeXML	public.xml	UTI is XML data
            //kUTTypeSourceCode	public.source-code	UTI is source code
            //kUTTypeCSource	public.c-source	UTI is C source code
            //kUTTypeObjectiveCSource	public.objective-c-source	UTI is Objective-C source code
            //kUTTypeCPlusPlusSource	public.c-plus-plus-source	UTI is C++ source code
            //kUTTypeObjectiveCPlusPlusSource	public.objective-c-plus-plus-source	UTI is Objective-C++ source code
            //kUTTypeCHeader	public.c-header	UTI is C header code
            //kUTTypeCPlusPlusHeader	public.c-plus-plus-header	UTI is C++ header source code
            //kUTTypeJavaSource	public.java-source	UTI is Java source code
            //kUTTypeOSAScript	com.apple.applescript.text	UTI is AppleScript source code
            //kUTTypeOSAScriptBundle	com.apple.applescript.script	UTI is AppleScript script file
            //kUTTypeJavaScript	com.netscape.javascript-source	UTI is a JavaScript source code
            //kUTTypePerlScript	public.perl-script	UTI is a Perl script
            //kUTTypePythonScript	public.python-script	UTI is a Python script
            //kUTTypeRubyScript	public.ruby-script	UTI is a Ruby script
            //kUTTypePHPScript	public.php-script	UTI is a PHP script
            //kUTTypeShellScript	public.shell-script	UTI is a shell script
            //kUTTypeAssemblyLanguageSource	public.assembly-source	UTI is Assembly-language source code
            //kUTTypeMakefile	public.make-source	UTI is Makefile source code
            //kUTTypePKCS12	com.rsa.pkcs-12	UTI is a PKCS #12 certificate
            //kUTTypeX509Certificate	public.x509-certificate	UTI is ax.509 certificate
            //kUTTypeElectronicPublication	org.idpf.epub-container	UTI is an EPUB electronic publication
            //kUTTypeWebArchive	com.apple.webarchive	UTI is a web archive
            //kUTTypeFolder	public.folder	UTI is a folder
            //kUTTypeVolume	public.volume	UTI is a volume
            //kUTTypePackage	com.apple.package	UTI is a package
            //kUTTypeBundle	com.apple.bundle	UTI is a bundle
            //kUTTypePluginBundle	com.apple.plugin	UTI is plug-in bundle
            //kUTTypeSpotlightImporter	com.apple.metadata-importer	UTI is a Spotlight metadata importer
            //kUTTypeColorSyncProfile	com.apple.colorsync-profile	UTI is a ColorSync color profile
            //kUTTypeVCard	public.vcard	UTI is vCard data
            //kUTTypeInkText	com.apple.ink.inktext	UTI is digital ink text
            //kUTTypeURL	public.url	UTI is URL data
            //kUTTypePDF	com.adobe.pdf	UTI is PDF data
            //kUTTypePostscript	com.adobe.postscript	UTI is PostScript data
            //kUTTypeRTFD	com.apple.rtfd	UTI is RTF with attachments data
            //kUTTypeFlatRTFD	com.apple.flat-rtfd	UTI is a flat RTF with attachments data
            //kUTTypeTXNTextAndMultimediaData	com.apple.txn.text-multimedia-data	UTI is an MLTE text file
            //kUTTypeWebKitWebArchive	com.apple.webarchive	UTI is a WebKit web archive
            //kUTTypeFileURL	public.file-url	UTI is a file URL
            //kUTTypeText	public.text	UTI is text data
            //kUTTypeFont	public.font	UTI is font data
            //kUTTypeDatabase	public.database	UTI is database data
            //kUTTypeCalendarEvent	public.calendar-event	UTI is iCalendar data
            //kUTTypeSpreadsheet	public.spreadsheet	UTI is a spreadsheet file
            //kUTTypePresentation	public.presentation	UTI is a presentation file
            //kUTTypeExecutable	public.executable	UTI is executable data
            //kUTTypeToolCommandFile	com.apple.terminal.shell-script	UTI is a tool command file
            //kUTTypeTaskpaperText	public.task-paper	UTI is a task paper file

            var uti = string.Empty;
            if (!string.IsNullOrEmpty(extension))
            {
                var fixedExtension = extension.Trim().TrimStart('.').ToLower();
                var mimeType = MimeTypes.MimeTypeByExtension(fixedExtension);
                if (string.IsNullOrEmpty(mimeType) || !mimeTypeUTI.TryGetValue(mimeType, out uti))
                {
                    uti = string.Format("public.{0}", fixedExtension);
                }
            }
            return uti;
        }
    }
}
