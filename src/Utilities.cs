/*
 * Asks other top-level windows to add an event-log entry or show a toast by broadcasting
 * registered window messages. Each public method pins every non-empty string argument, stores its
 * address as a 32-bit int in a sequential struct, then pins that struct and passes its address as
 * wParam to SendMessage. All handles are freed only after SendMessage returns, which happens once
 * the receiving windows have handled the message. The class also holds control-character strings
 * used to format notification text.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class Utilities
{
    #region BroadcastMsgs
    /// <summary>
    /// The same name yields the same message id in every process, so sender and receivers agree on
    /// the number without sharing a constant.
    /// </summary>
    [DllImport("user32", EntryPoint="RegisterWindowMessageA")]
    public static extern int RegisterWindowMessage([MarshalAs(UnmanagedType.LPStr)] string lpString);
    [DllImport("user32", EntryPoint = "SendMessageA")]
    public static extern int SendMessage(int hwnd, int wMsg, int wParam, int lParam);
    /// <summary>
    /// Each int field holds the address of a pinned string, or 0 when the string was empty.
    /// </summary>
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
    /// <summary>
    /// Sending to this handle delivers the message to every top-level window, not to one chosen
    /// recipient.
    /// </summary>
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
    /// Always returns true, because the SendMessage result is ignored. A null argument throws at
    /// the Length check before anything is pinned.
    /// </summary>
    public static bool AddEventEntry(string sUser, string sEvent)
    {
        MPL_EVENTLOG_INFO eventLogInfo = new MPL_EVENTLOG_INFO();
        eventLogInfo.nReserved = 0;
        GCHandle userHandle = new GCHandle();
        GCHandle eventHandle = new GCHandle();

        // Empty strings are never pinned, and their field stays 0. That 0 also tells the cleanup
        // below that no handle was allocated.
        if (sUser.Length < 1)
        {
            eventLogInfo.sUser = 0;
        }
        else 
        {
            userHandle = GCHandle.Alloc(sUser, GCHandleType.Pinned);
            eventLogInfo.sUser = userHandle.AddrOfPinnedObject().ToInt32();
        }

        if (sEvent.Length < 1)
        {
            eventLogInfo.sEvent = 0;
        }
        else
        {
            eventHandle = GCHandle.Alloc(sEvent, GCHandleType.Pinned);
            eventLogInfo.sEvent = eventHandle.AddrOfPinnedObject().ToInt32();
        }

        int messageId = RegisterWindowMessage("MessengerPlus_AddEventLog");
        // Pinning the struct boxes a copy, so every field must be set before this line.
        GCHandle infoHandle = GCHandle.Alloc(eventLogInfo, GCHandleType.Pinned);
        SendMessage(HWND_BROADCAST, messageId, infoHandle.AddrOfPinnedObject().ToInt32(), 1);

        // The field value records whether the handle was allocated, because freeing a default,
        // unallocated GCHandle throws.
        if (eventLogInfo.sEvent != 0)
        {
            eventHandle.Free();
        }
        if (eventLogInfo.sUser != 0)
        {
            userHandle.Free();
        }
        
        infoHandle.Free();
        return true;
    }

    public static bool DisplayToast(string sMessage, string sTitle, string sProgram, bool bPlaySound)
    {
        // Caps the message at 255 characters. For example, a 300-character message keeps only its
        // first 255.
        if (sMessage.Length > 255)
        {
            sMessage = sMessage.Substring(0, 255);
        }

        MPL_TOAST_INFO toastInfo = new MPL_TOAST_INFO();
        toastInfo.nReserved = 0;
        GCHandle titleHandle = new GCHandle();
        GCHandle programHandle = new GCHandle();
        GCHandle messageHandle = new GCHandle();

        if (sTitle.Length < 1)
        {
            toastInfo.sTitle = 0;
        }
        else
        {
            titleHandle = GCHandle.Alloc(sTitle, GCHandleType.Pinned);
            toastInfo.sTitle = titleHandle.AddrOfPinnedObject().ToInt32();
        }

        if (sProgram.Length < 1)
        {
            toastInfo.sProgram = 0;
        }
        else
        {
            programHandle = GCHandle.Alloc(sProgram, GCHandleType.Pinned);
            toastInfo.sProgram = programHandle.AddrOfPinnedObject().ToInt32();
        }

        if (sMessage.Length < 1)
        {
            toastInfo.sMessage = 0;
        }
        else
        {
            messageHandle = GCHandle.Alloc(sMessage, GCHandleType.Pinned);
            toastInfo.sMessage = messageHandle.AddrOfPinnedObject().ToInt32();
        }

        // This field is a flag, -1 to play a sound or 0 for none, and never holds a string
        // address.
        if (bPlaySound)
        {
            toastInfo.sSoundFile = -1;
        }
        else
        {
            toastInfo.sSoundFile = 0;
        }

        int messageId = RegisterWindowMessage("MessengerPlus_DisplayToast");
        GCHandle infoHandle = GCHandle.Alloc(toastInfo, GCHandleType.Pinned);
        SendMessage(HWND_BROADCAST, messageId, infoHandle.AddrOfPinnedObject().ToInt32(), 1);

        // Frees only the handles that were allocated, found by their nonzero address fields, just
        // as AddEventEntry does.
        if (toastInfo.sTitle != 0)
        {
            titleHandle.Free();
        }
        if (toastInfo.sProgram != 0)
        {
            programHandle.Free();
        }
        if (toastInfo.sMessage != 0)
        {
            messageHandle.Free();
        }

        infoHandle.Free();
        return true;
    }
}
