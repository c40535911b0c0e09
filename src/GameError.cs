/// <summary>
/// Defines public integer constants used as result and error codes, with no methods or state. The
/// values fall into bands by prefix: the OUTER_ entries hold 0 and 1 for failed and succeeded
/// results and 1000 for an unexpected error; MGS_ codes run from 20101 to 20125 for login,
/// connection and scene matters and from 21101 to 21136 for role, storage and cross matters; CAS_
/// codes use 50001 to 50004 for server checks, 51001 to 51014 for accounts, and 52000 to 52014 for
/// cards and items. All values in the class are distinct, so a code identifies a single constant.
/// Being `const`, each value is copied into calling assemblies at compile time, so renumbering one
/// requires rebuilding every assembly that reads it.
/// </summary>
public class GameError
{
    public const int OUTER_ERR_UNEXPECT = 1000;

    public const int OUTER_RESULT_SUCCEED = 1;

    public const int OUTER_RESULT_FAILED = 0;

    public const int MGS_ERR_VERSION = 20101;

    public const int MGS_ERR_REPEAT_LOGIN = 20102;

    public const int MGS_ERR_LAND_SCENE = 20103;

    public const int MGS_ERR_NO_CONNECT = 20104;

    public const int MGS_ERR_BLOCK_MOMENT = 20105;

    public const int MGS_ERR_TIME_OUT = 20106;

    public const int MGS_ERR_QUEUE_FULL = 20107;

    public const int MGS_ERR_STORAGE_FAILED = 20108;

    public const int MGS_ERR_CHAREGE_FAILED = 20109;

    public const int MGS_ERR_SWITCH_SCENE = 20110;

    public const int MGS_ERR_ACCOUNT_LOGGED = 20111;

    public const int MGS_ERR_ACCOUNT_INVALID = 20112;

    public const int MGS_ERR_CHARGE_BREAK = 20113;

    public const int MGS_ERR_PLAYER_FULL = 20114;

    public const int MGS_ERR_NO_ANY_SCENE = 20115;

    public const int MGS_ERR_KICK_OUT = 20116;

    public const int MGS_ERR_IN_PROCESSING = 20117;

    public const int MGS_ERR_CANT_PROCESS = 20118;

    public const int MGS_ERR_MESSAGE_ILLEGAL = 20119;

    public const int MGS_ERR_ACCOUNT_IN_GAME = 20120;

    public const int MGS_ERR_CANT_REPLACE = 20121;

    public const int MGS_ERR_SUPERVISOR_KICK_OUT = 20122;

    public const int MGS_ERR_SUPERVISOR_LOGGED = 20123;

    public const int MGS_ERR_DENY_ENTRY_SECNE = 20124;

    public const int MGS_ERR_CAN_NOT_RECONNECT = 20125;

    public const int MGS_ERR_ROLE_DUPLICATE = 21101;

    public const int MGS_ERR_ROLE_PROTECT = 21102;

    public const int MGS_ERR_ROLE_SAVE_FAIL = 21103;

    public const int MGS_ERR_ROLE_DATA = 21104;

    public const int MGS_ERR_ROLE_TOO_MANY = 21105;

    public const int MGS_ERR_ROLE_INDEX = 21106;

    public const int MGS_ERR_ROLE_NOT_FOUND = 21107;

    public const int MGS_ERR_ROLE_REPEAT = 21108;

    public const int MGS_ERR_ROLE_INVALID = 21109;

    public const int MGS_ERR_ROLE_EXISTS = 21110;

    public const int MGS_ERR_STORAGE_BUSY = 21111;

    public const int MGS_ERR_CHARGE_BUSY = 21112;

    public const int MGS_ERR_LETTER_TOO_MANY = 21113;

    public const int MGS_ERR_NO_ROLE_UID = 21114;

    public const int MGS_ERR_SWITCH_NO_SERVER = 21115;

    public const int MGS_ERR_SWITCH_CAN_NOT = 21116;

    public const int MGS_ERR_ROLE_TOO_BIG = 21117;

    public const int MGS_ERR_STATUS_CHANGED = 21118;

    public const int MGS_ERR_SET_LAND_SCENE = 21119;

    public const int MGS_ERR_NEW_ROLE_FAILED = 21120;

    public const int MGS_ERR_ROLE_BLOCKED = 21121;

    public const int MGS_ERR_LOGON_FAILED = 21122;

    public const int MGS_ERR_LOAD_ROLE_FAILED = 21123;

    public const int MGS_ERR_GET_ROLES_FAILED = 21124;

    public const int MGS_ERR_CREATE_ROLE_FAILED = 21125;

    public const int MGS_ERR_DELETE_ROLE_FAILED = 21126;

    public const int MGS_ERR_RECEIVER_NOT_FOUND = 21127;

    public const int MGS_ERR_ROLE_IN_USE = 21128;

    public const int MGS_ERR_VALIDATE_FAILED = 21129;

    public const int MGS_ERR_CONTINUE_FAILED = 21130;

    public const int MGS_ERR_ROLE_LOCKED = 21131;

    public const int MGS_ERR_DENY_CREATE_ROLE = 21132;

    public const int MGS_ERR_ACC_NOT_IS_OWNER = 21133;

    public const int MGS_ERR_CROSS_STATUS_ERROR = 21134;

    public const int MGS_ERR_CROSSING = 21135;

    public const int MGS_ERR_CROSS_NO_SERVER = 21136;

    public const int CAS_ERR_SERVER_ID = 50001;

    public const int CAS_ERR_SERVER_FORBID = 50002;

    public const int CAS_ERR_SERVER_IP = 50003;

    public const int CAS_ERR_GAME_ID = 50004;

    public const int CAS_ERR_NO_ACCOUNT = 51001;

    public const int CAS_ERR_ACCOUNT_PSWD = 51002;

    public const int CAS_ERR_ACCOUNT_BLOCK = 51003;

    public const int CAS_ERR_ACCOUNT_ONLY = 51004;

    public const int CAS_ERR_ACCOUNT_DENIED = 51005;

    public const int CAS_ERR_ILLEAGE_GM = 51006;

    public const int CAS_ERR_UNACTIVE = 51007;

    public const int CAS_ERR_EXPIRED = 51008;

    public const int CAS_ERR_SAVE_LOG = 51009;

    public const int CAS_ERR_GET_ITEM = 51010;

    public const int CAS_ERR_ACCOUNT_LOGGED = 51011;

    public const int CAS_ERR_ACCOUNT_LOCKED = 51012;

    public const int CAS_ERR_ACCOUNT_FORBID = 51013;

    public const int CAS_ERR_ACCOUNT_DUPLICATE = 51014;

    public const int CAS_ERR_CARD_ACCOUNT = 52000;

    public const int CAS_ERR_CARD_PSWD = 52001;

    public const int CAS_ERR_CARD_INVALID = 52002;

    public const int CAS_ERR_CARD_BLOCK = 52003;

    public const int CAS_ERR_CARD_DISCARD = 52004;

    public const int CAS_ERR_NO_POINTS = 52005;

    public const int CAS_ERR_CARD_FILL = 52006;

    public const int CAS_ERR_CARD_TYPE = 52007;

    public const int CAS_ERR_CARD_SELLED = 52008;

    public const int CAS_ERR_CARD_CANCEL = 52009;

    public const int CAS_ERR_CARD_SELL_CANCEL = 52010;

    public const int CAS_ERR_CARD_CANT_CANCEL = 52011;

    public const int CAS_ERR_ITEM_NOT_FOUND = 52012;

    public const int CAS_ERR_ITEM_AMOUNT_PRICE = 52013;

    public const int CAS_ERR_ITEM_PRICE_CHANGE = 52014;


}
