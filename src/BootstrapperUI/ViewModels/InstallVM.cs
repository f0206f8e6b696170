/*
 * Backs the install screen with the licence text, an agreement checkbox that gates the install
 * button, and the Windows stock shield icon. At construction the shield is fetched from the shell
 * through P/Invoke as a small icon handle. It is converted to a WPF BitmapSource and the handle is
 * then released. The rest of the constructor stores the caller's commands and loads localized
 * labels. Setting Checked also sets InstallEnabled, so the two always match.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace BootstrapperUI.ViewModels
{
    public class InstallVM : ViewModelBase
    {
        bool _installEnabled;
        BitmapSource _shieldImageSource;
        bool _checked;
        RelayCommand _closeCommand;
        RelayCommand _installCommand;

        /// <summary>
        /// Returns an HRESULT rather than setting the last error, so the result is checked with
        /// ThrowExceptionForHR.
        /// </summary>
        [DllImport("Shell32.dll", SetLastError = false)]
        static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Mirrors the native structure. Field order, sequential layout, Unicode strings and the
        /// 260-character inline path buffer must stay as they are for the call to fill it
        /// correctly. cbSize must hold the marshaled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        /// <summary>
        /// Flag values passed to the shell call; SHGSI_ICONLOCATION and SHGSI_LARGEICON are both
        /// zero, so OR-ing either in changes nothing.
        /// </summary>
        [Flags]
        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_SMALLICON = 0x000000001,
            SHGSI_SHELLICONSIZE = 0x000000004,
        }

        /// <summary>
        /// Stock icon identifiers passed as the first argument of the shell call; only SIID_SHIELD
        /// is used here.
        /// </summary>
        enum SHSTOCKICONID : uint
        {
            SIID_DOCNOASSOC = 0,
            SIID_DOCASSOC = 1,
            SIID_APPLICATION = 2,
            SIID_FOLDER = 3,
            SIID_FOLDEROPEN = 4,
            SIID_DRIVE525 = 5,
            SIID_DRIVE35 = 6,
            SIID_DRIVEREMOVE = 7,
            SIID_DRIVEFIXED = 8,
            SIID_DRIVENET = 9,
            SIID_DRIVENETDISABLED = 10,
            SIID_DRIVECD = 11,
            SIID_DRIVERAM = 12,
            SIID_WORLD = 13,
            SIID_SERVER = 15,
            SIID_PRINTER = 16,
            SIID_MYNETWORK = 17,
            SIID_FIND = 22,
            SIID_HELP = 23,
            SIID_SHARE = 28,
            SIID_LINK = 29,
            SIID_SLOWFILE = 30,
            SIID_RECYCLER = 31,
            SIID_RECYCLERFULL = 32,
            SIID_MEDIACDAUDIO = 40,
            SIID_LOCK = 47,
            SIID_AUTOLIST = 49,
            SIID_PRINTERNET = 50,
            SIID_SERVERSHARE = 51,
            SIID_PRINTERFAX = 52,
            SIID_PRINTERFAXNET = 53,
            SIID_PRINTERFILE = 54,
            SIID_STACK = 55,
            SIID_MEDIASVCD = 56,
            SIID_STUFFEDFOLDER = 57,
            SIID_DRIVEUNKNOWN = 58,
            SIID_DRIVEDVD = 59,
            SIID_MEDIADVD = 60,
            SIID_MEDIADVDRAM = 61,
            SIID_MEDIADVDRW = 62,
            SIID_MEDIADVDR = 63,
            SIID_MEDIADVDROM = 64,
            SIID_MEDIACDAUDIOPLUS = 65,
            SIID_MEDIACDRW = 66,
            SIID_MEDIACDR = 67,
            SIID_MEDIACDBURN = 68,
            SIID_MEDIABLANKCD = 69,
            SIID_MEDIACDROM = 70,
            SIID_AUDIOFILES = 71,
            SIID_IMAGEFILES = 72,
            SIID_VIDEOFILES = 73,
            SIID_MIXEDFILES = 74,
            SIID_FOLDERBACK = 75,
            SIID_FOLDERFRONT = 76,
            SIID_SHIELD = 77,
            SIID_WARNING = 78,
            SIID_INFO = 79,
            SIID_ERROR = 80,
            SIID_KEY = 81,
            SIID_SOFTWARE = 82,
            SIID_RENAME = 83,
            SIID_DELETE = 84,
            SIID_MEDIAAUDIODVD = 85,
            SIID_MEDIAMOVIEDVD = 86,
            SIID_MEDIAENHANCEDCD = 87,
            SIID_MEDIAENHANCEDDVD = 88,
            SIID_MEDIAHDDVD = 89,
            SIID_MEDIABLURAY = 90,
            SIID_MEDIAVCD = 91,
            SIID_MEDIADVDPLUSR = 92,
            SIID_MEDIADVDPLUSRW = 93,
            SIID_DESKTOPPC = 94,
            SIID_MOBILEPC = 95,
            SIID_USERS = 96,
            SIID_MEDIASMARTMEDIA = 97,
            SIID_MEDIACOMPACTFLASH = 98,
            SIID_DEVICECELLPHONE = 99,
            SIID_DEVICECAMERA = 100,
            SIID_DEVICEVIDEOCAMERA = 101,
            SIID_DEVICEAUDIOPLAYER = 102,
            SIID_NETWORKCONNECT = 103,
            SIID_INTERNET = 104,
            SIID_ZIPFILE = 105,
            SIID_SETTINGS = 106,
            SIID_DRIVEHDDVD = 132,
            SIID_DRIVEBD = 133,
            SIID_MEDIAHDDVDROM = 134,
            SIID_MEDIAHDDVDR = 135,
            SIID_MEDIAHDDVDRAM = 136,
            SIID_MEDIABDROM = 137,
            SIID_MEDIABDR = 138,
            SIID_MEDIABDRE = 139,
            SIID_CLUSTEREDDRIVE = 140,
            SIID_MAX_ICONS = 175,
        }

        public bool InstallEnabled
        {
            get { return _installEnabled; }
            set { _installEnabled = value; RaisePropertyChanged(nameof(InstallEnabled)); }
        }

        public BitmapSource ShieldImageSource
        {
            get { return _shieldImageSource; }
            set { _shieldImageSource = value; RaisePropertyChanged(nameof(ShieldImageSource)); }
        }

        /// <summary>
        /// Setting Checked also drives InstallEnabled, so whatever binds to InstallEnabled follows
        /// the agreement checkbox.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; InstallEnabled = _checked; RaisePropertyChanged(nameof(Checked)); }
        }

        public string Eula { get; }
        public string Close { get; }
        public string Install { get; }
        public string IAgree { get; }

        /// <summary>
        /// Settable with change notification, so the commands can be swapped after construction and
        /// a bound view picks up the new ones.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get { return _closeCommand; }
            set { _closeCommand = value; RaisePropertyChanged(nameof(CloseCommand));}
        }

        public RelayCommand InstallCommand
        {
            get { return _installCommand; }
            set { _installCommand = value; RaisePropertyChanged(nameof(InstallCommand));}
        }

        public InstallVM(RelayCommand closeRelayCommand, RelayCommand installRelayCommand)
        {
            // Runs first; if the shell call fails, ThrowExceptionForHR throws and construction
            // stops there.
            SetShieldIcon();

            _closeCommand = closeRelayCommand;
            _installCommand = installRelayCommand;

            // Both flags start false (InstallEnabled by default), so installing stays disabled
            // until the box is ticked.
            _checked = false;
            Eula = Resources.Resources.Eula;
            Close = Resources.Resources.Close;
            Install = Resources.Resources.Install;
            IAgree = Resources.Resources.IAgree;
        }

        /// <summary>
        /// Writes the backing field directly, so no change notification is raised; the image is
        /// already set before any view reads it.
        /// </summary>
        void SetShieldIcon()
        {
            // cbSize tells the shell which structure size the caller is using.
            var sii =
                new SHSTOCKICONINFO {cbSize = (uint) Marshal.SizeOf(typeof (SHSTOCKICONINFO))};
            // Asks for a small icon handle of the shield; a failing HRESULT becomes an exception.
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SHSTOCKICONID.SIID_SHIELD,
                SHGSI.SHGSI_ICON | SHGSI.SHGSI_SMALLICON, ref sii));
            // Int32Rect.Empty takes the whole icon, and the empty size options keep its own size.
            _shieldImageSource = Imaging.CreateBitmapSourceFromHIcon(
                sii.hIcon,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            // Releases the handle the shell returned, once the bitmap source has been created from
            // it.
            DestroyIcon(sii.hIcon);
        }
    }

}
