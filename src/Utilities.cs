using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class Utilities
{
    #region BroadcastMsgs
    [DllImport("user32", EntryPoint="RegisterWindowMessageA")]
    public static extern int RegisterWindowMessage([MarshalAs(UnmanagedType.LPStr)] string lpString);
    [DllImport("user32", EntryPoint = "SendMessageA")]
    public static extern int SendMessage(int hwnd, int wMsg, int wParam, int lParam);
    [StructLayout(LayoutKind.Sequential)]
    private struct MPL_EVENTLOG_INFO
    {
        public int sUser;
        public int sEvent;
        public int nReserved;
    }
    [StructLayout(LayoutKind.Sequential)]
    private struct MPL_TOAST_INFO
    {
        public int sTitle;
        public int sMessage;
        public int sProgram;
        public int sSoundFile;
        public int nReserved;
    }
    private const int HWND_BROADCAST = 0xffff;
    #endregion
    //CC Notification charactes
    public static readonly string sCCNotify = "\x12";     //Device Control 2
    public static readonly string sCCColor = "\x3";       //End of Text
    public static readonly string sCCBold = "\x2";        //Start of Text
    public static readonly string sCCItalic = "\x5";      //Enquiry
    public static readonly string sCCUnderline = "\x1f";  //Unit Separator
    public static readonly string sCCStrikeout = "\x6";   //Acknowledge
    public static readonly string sCCReset = "\xf";       //Shift in
    public static readonly string sCCNoIcon = "\x8";      //Backspace
    public static readonly string sCCMeStart = "«I ";     //Special characters to add an icon
    public static readonly string sCCMeEnd = "»";


    /// <summary>
    /// Posts a user/event pair to the add-on's event log. An empty string is sent as a null
    /// pointer, and a null argument throws before anything is sent. The result is always true,
    /// whatever the receivers do.
    /// </summary>
    public static bool AddEventEntry(string sUser, string sEvent)
    {
        MPL_EVENTLOG_INFO mplE_EVENTLOG_INFO = new MPL_EVENTLOG_INFO();
        mplE_EVENTLOG_INFO.nReserved = 0;
        GCHandle gCHandle = new GCHandle();
        GCHandle gCHandle2 = new GCHandle();

        if (sUser.Length < 1)
        {
            mplE_EVENTLOG_INFO.sUser = 0;
        }
        else 
        {
            // Pinning keeps the string from moving while its address sits in the struct; the
            // address is truncated to 32 bits, so this only holds in a 32-bit process.
            gCHandle = GCHandle.Alloc(sUser, GCHandleType.Pinned);
            mplE_EVENTLOG_INFO.sUser = gCHandle.AddrOfPinnedObject().ToInt32();
        }

        if (sEvent.Length < 1)
        {
            mplE_EVENTLOG_INFO.sEvent = 0;
        }
        else
        {
            gCHandle2 = GCHandle.Alloc(sEvent, GCHandleType.Pinned);
            mplE_EVENTLOG_INFO.sEvent = gCHandle2.AddrOfPinnedObject().ToInt32();
        }

        int num;
        GCHandle gCHandle3;

        num = RegisterWindowMessage("MessengerPlus_AddEventLog");
        // Alloc boxes a copy of the struct, so the fields must all be set before this line; later
        // changes to the local would not be sent.
        gCHandle3 = GCHandle.Alloc(mplE_EVENTLOG_INFO, GCHandleType.Pinned);
        // Broadcasting with SendMessage blocks until every top-level window has handled the
        // message, so the pinned strings and struct stay valid for the whole call and may only be
        // freed after it returns.
        SendMessage(65535, num, gCHandle3.AddrOfPinnedObject().ToInt32(), 1);

        // A nonzero field marks the handle as allocated; empty strings left their field at 0 and
        // their default GCHandle must not be freed.
        if (mplE_EVENTLOG_INFO.sEvent != 0)
        {
            gCHandle2.Free();
        }
        if (mplE_EVENTLOG_INFO.sUser != 0)
        {
            gCHandle.Free();
        }
        
        gCHandle3.Free();
        return true;
    }

    /// <summary>
    /// Same pinning and freeing pattern as AddEventEntry, with three optional strings.
    /// </summary>
    public static bool DisplayToast(string sMessage, string sTitle, string sProgram, bool bPlaySound)
    {
        // Messages are cut to their first 255 characters, so a 300-character message arrives as
        // 255.
        if (sMessage.Length > 255)
        {
            sMessage = sMessage.Substring(0, 255);
        }

        MPL_TOAST_INFO mplT_TOAST_INFO = new MPL_TOAST_INFO();
        mplT_TOAST_INFO.nReserved = 0;
        GCHandle gCHandle = new GCHandle();
        GCHandle gCHandle2 = new GCHandle();
        GCHandle gCHandle3 = new GCHandle();

        if (sTitle.Length < 1)
        {
            mplT_TOAST_INFO.sTitle = 0;
        }
        else
        {
            gCHandle = GCHandle.Alloc(sTitle, GCHandleType.Pinned);
            mplT_TOAST_INFO.sTitle = gCHandle.AddrOfPinnedObject().ToInt32();
        }

        if (sProgram.Length < 1)
        {
            mplT_TOAST_INFO.sProgram = 0;
        }
        else
        {
            gCHandle2 = GCHandle.Alloc(sProgram, GCHandleType.Pinned);
            mplT_TOAST_INFO.sProgram = gCHandle2.AddrOfPinnedObject().ToInt32();
        }

        if (sMessage.Length < 1)
        {
            mplT_TOAST_INFO.sMessage = 0;
        }
        else
        {
            gCHandle3 = GCHandle.Alloc(sMessage, GCHandleType.Pinned);
            mplT_TOAST_INFO.sMessage = gCHandle3.AddrOfPinnedObject().ToInt32();
        }

        if (bPlaySound)
        {
            // Only zero or -1 is ever stored here; -1 stands for playing a sound, not for a file
            // name pointer.
            mplT_TOAST_INFO.sSoundFile = -1;
        }
        else
        {
            mplT_TOAST_INFO.sSoundFile = 0;
        }

        int num;
        GCHandle gCHandle4;

        num = RegisterWindowMessage("MessengerPlus_DisplayToast");
        gCHandle4 = GCHandle.Alloc(mplT_TOAST_INFO, GCHandleType.Pinned);
        SendMessage(65535, num, gCHandle4.AddrOfPinnedObject().ToInt32(), 1);

        if (mplT_TOAST_INFO.sTitle != 0)
        {
            gCHandle.Free();
        }
        if (mplT_TOAST_INFO.sProgram != 0)
        {
            gCHandle2.Free();
        }
        if (mplT_TOAST_INFO.sMessage != 0)
        {
            gCHandle3.Free();
        }

        gCHandle4.Free();
        return true;
    }
}
