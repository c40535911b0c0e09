/// <summary>
/// Declares, as an abstract entity type, a set of callbacks that each return an int. They cover
/// connection and login steps, scene entry and exit, objects and their properties, and views and
/// the items within them. They also cover record tables held on objects, on views, on view items
/// and on the scene, plus movement and links. A concrete subclass must implement every callback.
/// Because the type derives from IEntity, such a subclass can be created through the entity factory
/// like any other entity. The generic creation path additionally needs a public parameterless
/// constructor.
/// </summary>
public abstract class IGameMsgHandler : IEntity
{
    /// <summary>
    /// The constructor is protected, so only subclasses can call it; the factory always builds a
    /// concrete subclass.
    /// </summary>
    protected IGameMsgHandler()
    {
    }

    public abstract int OnSetVersion(int version, byte[] addr);
    public abstract int OnConnect(bool res);
    public abstract int OnSetVerify(int width, int height, byte[] code, byte[] pdata);
    public abstract int OnSetEncode();
    public abstract int OnErrorCode(int error_code);

    public abstract int OnAccountCreate(int result);
    public abstract int OnSendYiyanSuc(int result);
    public abstract int OnGetYiyanSuc(int iID, string str0, string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, string str9);
    public abstract int OnLoginSucceed(int roles);
    public abstract int OnChooseSucceed();

    /// <summary>
    /// The world info arrives as a char array rather than as a string.
    /// </summary>
    public abstract int OnWorldInfo(int info_type, char[] info);
    public abstract int OnTeriminate(int reason);

    public abstract int OnPropertyTable(int property_num);

    public abstract int OnRecordTable(int record_num);

    public abstract int OnSpeech(string ident, string content);
    public abstract int OnSystemInfo(int type, string info);
    public abstract int OnMenu(string ident, int count);
    public abstract int OnClearMenu();
    /// <summary>
    /// This is the only callback whose arguments come as a MarsList rather than as typed
    /// parameters.
    /// </summary>
    public abstract int OnCustom(MarsList args);
    public abstract int OnIdle();
    public abstract int OnWarning(int type, string info);
    public abstract int OnFromGmcc(int gm_id, string gm_name, string info);
    public abstract int OnServerInfo(int server_num);
    public abstract int OnQueue(int queue, int position);
    public abstract int OnEntryScene(string player_ident, int scene_property_num);
    public abstract int OnExitScene();
    public abstract int OnAddObject(string ident, int property_num);
    public abstract int OnBeforeRemoveObject(string ident);
    public abstract int OnRemoveObject(string ident);

    public abstract int OnSceneProperty(int property_num);
    /// <summary>
    /// Object properties come in two forms: a whole batch, counted by property_num, or a single
    /// change named by prop_name.
    /// </summary>
    public abstract int OnObjectProperty(string ident, int property_num);
    public abstract int OnObjectPropertyChange(string ident, string prop_name);
    public abstract int OnViewObjProperty(string view_ident, string item_ident, int property_num);
    public abstract int OnViewObjPropertyChange(string view_ident, string item_ident, string prop_name);

    /// <summary>
    /// Views are addressed by view_ident, and the items inside a view by item_ident.
    /// </summary>
    public abstract int OnCreateView(string view_ident, int capacity, int property_num);
    public abstract int OnDeleteView(string view_ident);
    public abstract int OnViewProperty(string view_ident, int property_num);
    public abstract int OnViewAdd(string view_ident, string item_ident, int property_num);
    public abstract int OnViewRemove(string view_ident, string item_ident);
    public abstract int OnViewChange(string view_ident, string old_item_ident, string new_item_ident);

    /// <summary>
    /// Row-range callbacks take start_row and row_num, and single-row callbacks take one row. The
    /// single-grid callbacks further down add a column to the row.
    /// </summary>
    public abstract int OnViewRecordAddRow(string view_ident, string record_name, int start_row, int row_num);
    public abstract int OnViewRecordBeforeRemoveRow(string view_ident, string record_name, int row);
    public abstract int OnViewRecordRemoveRow(string view_ident, string record_name, int row);
    public abstract int OnViewRecordGrid(string view_ident, string record_name, int grid_num);
    public abstract int OnViewRecordClear(string view_ident, string record_name);

    /// <summary>
    /// These are the same record callbacks as the view ones above, narrowed one level further by
    /// item_ident within the view.
    /// </summary>
    public abstract int OnViewObjRecordAddRow(string view_ident, string item_ident, string record_name, int start_row, int row_num);
    public abstract int OnViewObjRecordBeforeRemoveRow(string view_ident, string item_ident, string record_name, int row);
    public abstract int OnViewObjRecordRemoveRow(string view_ident, string item_ident, string record_name, int row);
    public abstract int OnViewObjRecordGrid(string view_ident, string item_ident, string record_name, int grid_num);
    public abstract int OnViewObjRecordClear(string view_ident, string item_ident, string record_name);
    public abstract int OnViewObjRecordSingleGrid(string view_ident, string item_ident, string record_name, int row, int col);

    /// <summary>
    /// Here the record belongs to the object named by ident.
    /// </summary>
    public abstract int OnRecordAddRow(string ident, string record_name, int start_row, int row_num);
    public abstract int OnRecordBeforeRemoveRow(string ident, string record_name, int row);
    public abstract int OnRecordRemoveRow(string ident, string record_name, int row);
    public abstract int OnRecordGrid(string ident, string record_name, int grid_num);
    public abstract int OnRecordClear(string ident, string record_name);
    public abstract int OnRecordSingleGrid(string ident, string record_name, int row, int col);

    /// <summary>
    /// Scene record callbacks take only the record name, with no object or view ident.
    /// </summary>
    public abstract int OnSceneRecordAddRow(string record_name, int start_row, int row_num);
    public abstract int OnSceneRecordBeforeRemoveRow(string record_name, int row);
    public abstract int OnSceneRecordRemoveRow(string record_name, int row);
    public abstract int OnSceneRecordGrid(string record_name, int grid_num);
    public abstract int OnSceneRecordClear(string record_name);
    public abstract int OnSceneRecordSingleGrid(string record_name, int row, int col);

    public abstract int OnLocation(string ident);
    public abstract int OnMoving(string ident);
    public abstract int OnAllDestination(int object_num);

    /// <summary>
    /// The link position is passed as three float coordinates plus an orientation, relative to the
    /// object named by link_ident.
    /// </summary>
    public abstract int OnLinkTo(string ident, string link_ident, float link_x, float link_y, float link_z, float link_orient);
    public abstract int OnLinkMove(string ident, string link_ident, float link_x, float link_y, float link_z, float link_orient);
    public abstract int OnUnLink(string ident);
    public abstract int OnServerChargeValidstring(string valid_string);
}
