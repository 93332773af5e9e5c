/*
 * Defines the integer codes that viewer and host exchange to name file-transfer commands and their
 * replies. It also holds item-type codes, acknowledgement-counter and round-trip tuning values,
 * settings section and key names, and three process-wide static strings. Every value is a
 * compile-time constant except those three strings, which any code can reassign at run time. Codes
 * are not unique across groups. Values such as 1, 8, 47 and 114 appear under more than one name,
 * so a received number only has meaning within the message field and flow it was read from.
 */
namespace FileBrowser.cs
{
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly. Its const and static
    /// members are reached through the class name, never through an instance.
    /// </summary>
    class JALVERAConstants
    {
        // COMMANDS TO BE USED BY VIEWER

        public const int	        JALVERA_FT_CMD_CREATE_NEW_FOLDER        = 1;
        public const int	        JALVERA_FT_CMD_RENAME_FILE              = 2;
        public const int	        JALVERA_FT_CMD_RENAME_FOLDER            = 3;
        public const int	        JALVERA_FT_CMD_DELETE_ITEM              = 4;
        public const int	        JALVERA_FT_CMD_DELETE_FOLDER            = 5;
        public const int	        JALVERA_FT_CMD_GET_SUB_ITEMS            = 6;
        public const int	        JALVERA_FT_RENAME_SUCCESS               = 7;//Rename Success ACK for renaming
        public const int	        JALVERA_FT_RENAME_FAILED                = 8;//Rename Failure ACK for renaming
        public const int	        JALVERA_FT_DELETE_SUCCESS               = 9;
        public const int	        JALVERA_FT_DELETE_FAILED                = 10;
        /// <summary>
        /// Entries are grouped by topic, not by value, as with 92 and 93 sitting among codes below
        /// 20. Search the whole file for a number before giving it to a new code.
        /// </summary>
        public const int            JALVERA_FT_PATHFOUND                    = 92;
        public const int            JALVERA_FT_PATHNOTFOUND                 = 93;
        /// <summary>
        /// The create-folder success and failure replies take 11 and 12, the first values after the
        /// delete replies at 9 and 10.
        /// </summary>
        public const int            JALVERA_FT_CMD_CREATE_NEW_FOLDER_SUCCESS = 11;
        public const int	        JALVERA_FT_CMD_CREATE_NEW_FOLDER_FAILED  = 12;
        /// <summary>
        /// The RRC_ prefix differs from the surrounding names, but these share the same number
        /// space. Values 13 to 15 are used by no other code in this file.
        /// </summary>
        public const int	        RRC_FT_FILEEXITS_ERROR              = 13;
        public const int	        RRC_FT_FILEEXITS_CONTINUE           = 14;
        public const int	        RRC_FT_FILEEXITS_ABORT              = 15;//V2H Backup
        public const int	        RRC_FT_NEWFOLDER                    = 40;
        /// <summary>
        /// Values 56 to 59 run consecutively and no other constant here takes them.
        /// </summary>
        public const int	        JALVERA_FT_FILEPATHEXISTS_CHECK         = 56;
        public const int	        JALVERA_FT_FILEPATH_EXISTS_ISDIRECTORY  = 57;
        public const int	        JALVERA_FT_FILEPATH_EXIST_ISFILE        = 58;
        public const int	        JALVERA_FT_FILEPATH_DOESNOTEXIST        = 59;
        /// <summary>
        /// This value is negative, unlike the similarly named JALVERA_FT_FILEPATH_DOESNOTEXIST at
        /// 59. A comparison against one of the two never matches the other.
        /// </summary>
        public const int	        JALVERA_FT_FILEPATH_DOESNOTEXISTS       = -8;

        public const int	        JALVERA_FT_CMD_BACKUP                   = 16;
        public const int	        JALVERA_FT_CMD_FULL_BACKUP              = 17;//First command which is sent to host by V for actual backup

        public const int	        JALVERA_FT_CMD_UPLOAD_ACK_ALREADY_EXISTS= 18;
        public const int	        JALVERA_FT_CMD_UPLOAD_ACK_END           = 19;//This command will tell the host that what ever the files left will be sent in few secs.
        public const int	        JALVERA_FT_CMD_UPLOAD_LIST              = 20;

        public const int	        JALVERA_FT_CMD_RESUMEBACKUP             = 35;
        public const int	        JALVERA_FT_CMD_CLOSE                    = 37;
        public const int	        JALVERA_FT_CMD_STOPTRANSFER             = 38;
        public const int            JALVERA_FT_CMD_FULL_BACKUP_COMPLETE     = 41;//V2H Backup


        //FPT_START for viewer commmands
        public const int	        JALVERA_FT_SEND_VIEWER_NAME             = 90;
        public const int	        JALVERA_FT_SEND_INITIALPATH             = 91;
        public const int	        JALVERA_SEND_VIEWERVER_GET_HOSTVER      = 94;

        // COMMANDS TO BE USED BY HOST

        public const int	        JALVERA_FT_SEND_TO_ENABLE               = 95;
        public const int            JALVERA_FT_SEND_TO_FLOW                 = 96;
        /// <summary>
        /// The host-side names at 21 to 25 repeat the viewer-side names at 16 to 20 with their own
        /// values, so these two sets never collide with each other.
        /// </summary>
        public const int	        JALVERA_HFT_CMD_BACKUP                  = 21;
        public const int	        JALVERA_HFT_CMD_FULL_BACKUP             = 22;

        public const int	        JALVERA_HFT_CMD_UPLOAD_ACK_ALREADY_EXISTS= 23;
        public const int	        JALVERA_HFT_CMD_UPLOAD_ACK_END          = 24;
        public const int	        JALVERA_HFT_CMD_UPLOAD_LIST             = 25;
        public const int	        JALVERA_HFT_CMD_CREATE_NEW_FOLDER       = 26;
        public const int	        JALVERA_HFT_CMD_CREATE_NEW_FOLDER_SUCCESS= 27;
        public const int                JALVERA_HFT_CMD_CREATE_NEW_FOLDER_FAILED = 28;
        public const int                JALVERA_HFT_CMD_FULL_BACKUP_COMPLETE    = 29;//This will tell the V list will be successfully sent, ACK the close cmd.
        public const int                JALVERA_HFT_CMD_OVERRIDEFILE_YES_NO     = 30;
        public const int                JALVERA_HFT_CMD_OVERRIDEFILE_YES        = 31;
        public const int                JALVERA_HFT_CMD_OVERRIDEFILE_NO         = 32;
        public const int                JALVERA_HFT_CMD_DUMMY                   = 33;
        public const int                JALVERA_HFT_CMD_FULL_EXISTING_ITEM_BACKUP = 34;
        public const int	        JALVERA_HFT_CMD_RESUMEBACKUP            = 36;
        public const int                JALVERA_HFT_CMD_STOPTRANSFER            = 39;
        public const int	        JALVERA_HFT_CMD_H2VBACKUP               = 42;
        public const int	        JALVERA_HFT_CMD_H2VRESUMEBACKUP         = 43;
        public const int	        JALVERA_HFT_CMD_H2VCLOSE                = 44;
        public const int	        JALVERA_HFT_CMD_H2VSTOP                 = 45;
        public const int	        JALVERA_HFT_CMD_H2VSKIP_DELETED         = 46;
        /// <summary>
        /// Values 47 and 48 are viewer-side names placed among host ones. JALVERA_CMD_USERCLOSE
        /// further down reuses 47.
        /// </summary>
        public const int	        JALVERA_FT_CMD_USERCLOSE	            = 47;
	    public const int	        JALVERA_FT_CMD_SKIPITEM		            = 48;

        public const int		    JALVERA_HFT_CMD_SKIPITEM		        = 49;
        public const int		    JALVERA_HFT_CMD_FT_END				    = 52;
        public const int		    JALVERA_HFT_CMD_PRINT				    = 54;
        public const int		    JALVERA_HFT_CMD_PRINTCLOSE			    = 55;
        /// <summary>
        /// The drag-and-drop codes skip 61. Value 65 is taken by the paste command defined further
        /// down.
        /// </summary>
        public const int		    JALVERA_DD_CMD_DROP					    = 60;
        public const int		    JALVERA_DD_CMD_DROP_FOLDER			    = 62;
        public const int		    JALVERA_DD_CMD_V2H_DESTINATIONWRITEPERMISSIONISSUE  = 63;
        public const int		    JALVERA_DD_CMD_V2H_SOURCEREADPERMISSIONISSUE        = 64;
        /// <summary>
        /// Codes from 220 upward continue further down at 224 to 227, 231, 233 and 238. Check those
        /// before taking a new value in this range.
        /// </summary>
        public const int		    JALVERA_FT_CMD_CLOSEVIEWER				            = 220;
        public const int		    JALVERA_FT_CMD_CREDAUTHENTICATE			            = 221;
        public const int		    JALVERA_FT_CMD_AUTHENTICATE				= 222;
        public const int		    JALVERA_FT_CMD_PROTOCOL					= 223;

        //MAC Paste

        // 65 is found to be unused, so reusing for MAC EFT-CP-Paste-V2H-Command
        public const int JALVERA_CP_CMD_V2H_PASTE = 65;

        // JALVERA data  packet type ids

        // Significance for viewer version is when host receives the new version message, it presumes viewer supports new features already and sends accordingly
        // Significance for host version is when viewer receives host version is before 1.0.1, APIVERSIONMISMATCH condition will trigger older API compatibility.
        public const int		    FT_VIEWERVERSION					= 1; //Actual version-5,reverted for compatibility before FT_VERSION_CHANGE
        public const int		    FT_HOSTVERSION					    = 16;//Actual version-16,reverted for compatibility before FT_VERSION_CHANGE

        // MAC 
        public const int STD_VIEWERNAMELEN = 18;
        // EOF MAC

        public const int FILE = 0;
        /// <summary>
        /// FILE to DRIVE (0 to 4) form a separate set from the command codes. FOLDER and the
        /// create-folder command are both 1, so the two sets cannot be told apart if read from the
        /// same field.
        /// </summary>
        public const int FOLDER = 1;
        public const int USE_THIS_NO = 2;
        public const int END_OF_READ = 3;
        public const int DRIVE = 4;

        /// <summary>
        /// Values 137 to 139 lie above every other code in this file except those from 171 upward.
        /// </summary>
        public const int JALVERA_FT_CMD_UDPCONNECTION = 137;
        public const int JALVERA_FT_CMD_UDPCONNECTIONSTOP = 138;
        public const int JALVERA_FT_CMD_STARTUDPCONNECTION = 139;
        public const int JALVERA_H2VFT_CMD_ACKFORSTOPTRANSFERANDSWITCHUDP = 50;
        public const int JALVERA_V2HFT_CMD_ACKFORSTOPTRANSFERANDSWITCHUDP = -50;//Signed value of 50
        public const int JALVERA_FT_CMD_OSTYPE = 224;
        public const int JALVERA_FT_CMD_FTLOG = 233;

        public const int JALVERA_FT_CMD_PERMISSION = 225;
        public const int JALVERA_FT_CMD_Close_PERMISSIONPOPUP = 226;
        public const int JALVERA_FT_CMD_Close_FTPOPUP = 227;

        /// <summary>
        /// Like -8 and -50, this code is negative. Any field carrying these command numbers must be
        /// read as a signed integer, or the negative codes turn into large positive ones.
        /// </summary>
        public const int JALVERA_FT_CMD_ACCESSDENIED = -6;
        public const int JALVERA_HFT_CMD_DUMMYFOR46 = 70;
        public const int JALVERA_HFT_CMD_ACKFORONECHUNK = 68;
        public const int JALVERA_FT_CMD_ACKFORENDOFFILE = 69;

        public const int JALVERA_FT_CMD_TOSTARTSEC_CON = 231;
        public const int JALVERA_FT_CMD_DUMMYFOR_SESSIONALIVE = 171;
        public const int JALVERA_FT_CMD_ACK_SESSIONALIVE = 172;
        public const int JALVERA_FT_CMD_JSONLIST = 238;

        /// <summary>
        /// Values 75 to 84 run consecutively. The 71 to 73 entries just below fill part of the gap
        /// before 75, leaving 74 unused by any name here.
        /// </summary>
        public const int JALVERA_FT_CMD_MULTIPLECONNECTIONINDEX = 75;
        public const int JALVERA_FT_CMD_FILEACCESSCLOUDUPLOADDETAILS = 76;
        public const int JALVERA_FT_CMD_FILEACCESSCLOUDUPLOADDATA = 77;
        public const int JALVERA_FT_CMD_FILEACCESSSEARCHDETAILS = 78;
        public const int JALVERA_FT_CMD_FILEACCESSSEARCHDATA = 79;
        public const int JALVERA_FT_CMD_FILEACCESSZIPFOLDERDETAILS = 80;
        public const int JALVERA_FT_CMD_FILEACCESSZIPFOLDERDATA = 81;
        public const int JALVERA_FT_CMD_FILEACCESSSESSIONID = 82;
        public const int JALVERA_FT_CMD_FILEACCESSLISTDETAILS = 83;
        public const int JALVERA_FT_CMD_FILEACCESSLISTDATA = 84;
        public const int JALVERA_FT_CMD_LANSecond = 71;
        public const int JALVERA_FT_CMD_LANRequest = 72;
        public const int JALVERA_FT_CMD_LocalSpeed = 73;

        /// <summary>
        /// This is a long zero, so comparisons and assignments with long values need no int-to-long
        /// conversion.
        /// </summary>
        public const long ZERO = 0L;

        /// <summary>
        /// In the acknowledgement-counter settings, the starting value 3 lies inside the range 1 to
        /// 10 bounded by MIN and MAX. CHECK is 2.
        /// </summary>
        public const int JALVERA_FT_STARTACKCOUNTER = 3;
        public const int JALVERA_FT_MINACKCOUNTER = 1;
        public const int JALVERA_FT_MAXACKCOUNTER = 10;
        public const int JALVERA_FT_ACKCOUNTERCHECK = 2;
        /// <summary>
        /// RTTMIN (500) is half of RTT (1000). Both are plain ints with no unit attached here.
        /// </summary>
        public const int JALVERA_FT_RTT = 1000;
        public const int JALVERA_FT_RTTMIN = 500;

        /// <summary>
        /// These are the section name and the two key names used to look up settings. Changing any
        /// of these strings stops previously saved values from being found under them.
        /// </summary>
        public const string JALVERA_INI_SEC_GEN = "General Settings";
        public const string JALVERA_INI_LanDataIV = "LanDataIV";
        public const string JALVERA_INI_LanDataYEK = "LANDataYek";

        /// <summary>
        /// This group holds two runs, 101 to 104 and 111 to 114. Values 51, 47 and 8 sit apart from
        /// them, and 47 and 114 each appear twice.
        /// </summary>
        public const int JALVERA_CMD_FOR_CMD = 101;
        public const int JALVERA_CMD_FOR_CMD_VERSIONNUMBER = 102;
        public const int JALVERA_CMD_FOR_CMD_FOREXIT = 103;
        public const int JALVERA_CMD_FOR_CMD_CANCELPROCESS = 104;
        public const int JALVERA_CMD_START = 111;
        public const int JALVERA_CMD_INPUT = 112;
        public const int JALVERA_CMD_OUTPUT = 113;
        public const int JALVERA_CMD_VIEWERCLOSE = 114;
        /// <summary>
        /// This has the same value as JALVERA_CMD_VIEWERCLOSE. A switch cannot hold separate case
        /// labels for both, and an equality test cannot tell them apart.
        /// </summary>
        public const int JALVERA_CMD_HOSTLOGOUT = 114;
        /// <summary>
        /// This equals JALVERA_FT_CMD_USERCLOSE (47), so the two names are interchangeable wherever
        /// they are compared.
        /// </summary>
        public const int JALVERA_CMD_USERCLOSE = 47;
        public const int JALVERA_HFT_CMD_CHECKEXTERNALDRIVE = 51;
        /// <summary>
        /// Value 8 is also JALVERA_FT_RENAME_FAILED. Which one it means depends only on where it is
        /// read.
        /// </summary>
        public const int MESSAGE_KILL = 8;

        /// <summary>
        /// These static mutable fields are shared by the whole process. They start empty and hold
        /// whatever was last assigned.
        /// </summary>
        public static string LeftSourcePath = string.Empty;
        public static string RightSourcePath = string.Empty;
        /// <summary>
        /// This is a pipe-separated extension list. Its trailing pipe makes a split on '|' yield
        /// one empty final entry. Some extensions are listed in both cases, such as .zip and .ZIP,
        /// while others, such as .ppt, appear only in lower case, so an exact-case match would miss
        /// .PPT.
        /// </summary>
        public static string EXCLUDE_EXTN = ".zip|.ZIP|.rar|.RAR|.jpeg|.exe|.JPEG|.jpg|.EXE|.JPG|.apk|.001|.asec|.z01|.zab|.002|.isz|.jar|.iwa|.ipa|.pak|.xap|.b1|.webarchive|.cso|.003|.7z.001|.dlc|.cbr|.part1.rar|.egg|.arc|.tgz|.air|.edz|.xsn|.7z|.ace|.ex_|.004|.djprojects|.ndf|.hqx|.wmz|.7z.002|.as4a|.pkg|.z02|.tar-z|.ppt|.r70|.xxl|.7z.010|.pdf|.PDF|";
    }
}
