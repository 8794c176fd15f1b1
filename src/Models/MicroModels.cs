/*
 * Plain data classes shared across the app, with no behaviour beyond property initializers;
 * callers create, fill and read them. Some carry server records whose values are almost all
 * strings, and some carry JSON whose camelCase keys Json.NET attributes map onto PascalCase
 * properties. Others hold live Xamarin.Forms controls: SectionControls, OTMControls and
 * TableWiseControls keep one typed list per control kind, and FieldValues gathers form data as
 * flat strings and string arrays. Collection members are null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Custom_Renderer;

namespace ZalriTix.Models
{
    /// <summary>
    /// Four connection settings held as strings; nothing here checks them, so empty or null values
    /// pass straight through to whatever reads them.
    /// </summary>
    public class AppConfig
    {
        public  string Region { get; set; }
        public  string LiveAPIURL { get; set; }
        public  string S3Path { get; set; }
        public  string BucketName { get; set; }
    }

    public class ClientRegion
    {
        public string URL { get; set; }
    }

    /// <summary>
    /// One ranking entry; Rank is a string, so an ordinal text sort puts "10" before "2" unless the
    /// caller parses it first.
    /// </summary>
    public class StarPerformers
    {
        public string Rank { get; set; }
        public string User { get; set; }
        public string User_Full_Name { get; set; }
        public string Photo { get; set; }
    }

    /// <summary>
    /// Pairs a group's display text with its ID; both are strings and neither is validated.
    /// </summary>
    public class ddlGroupItemsModel
    {
        public string Group_Display_Name { get; set; }
        public string Group_ID { get; set; }
    }

    /// <summary>
    /// Metadata for one form field. Every member is a string, including flags such as Mandatory and
    /// Is_Enable and numbers such as Max_Length and Grid_Order, so callers must compare or parse
    /// text and handle null when a key is absent.
    /// </summary>
    public class FieldDetails
    {
        public string Field_ID { get; set; }
        public string Field_Name { get; set; }
        public string Display_Name { get; set; }
        public string Field_Type { get; set; }
        public string Valid_Values { get; set; }
        public string Default_Values { get; set; }
        public string Grid_Order { get; set; }
        public string Data_Type { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
        public string Mandatory { get; set; }
        public string Is_Enable { get; set; }
        /// <summary>
        /// Max_Length, Min_Range and Max_Range stay as text; int.Parse on a null or empty value
        /// throws, so readers need a guard or TryParse.
        /// </summary>
        public string Max_Length { get; set; }
        public string Unique { get; set; }
        public string Tooltip { get; set; }
        public string Footer { get; set; }
        public string Alternate_Field { get; set; }
        public string Flag { get; set; }
        public string Expression_Flag { get; set; }
        public string Expression_Child_Flag { get; set; }
        public string Expression_Formula { get; set; }
        /// <summary>
        /// Section_ID, Section and Section_Order place the field in a section; Section_Order is a
        /// string, so "10" sorts before "9" under text comparison.
        /// </summary>
        public string Section_ID { get; set; }
        public string Section { get; set; }
        public string Section_Order { get; set; }
        public string Min_Range { get; set; }
        public string Max_Range { get; set; }
        public string Formula { get; set; }
        public string Is_Multiline { get; set; }
        public string Count_Flag { get; set; }
        public string Column_Width { get; set; }
        public string Is_Encrypted { get; set; }
        public string External_DB { get; set; }
        public string Cumulative_Flag { get; set; }
        public string Round_Off { get; set; }
        public string Cumulative_Field { get; set; }
        public string Amount_Word { get; set; }
        public string Is_Currency { get; set; }
        public string Currency { get; set; }
        public string Table_No { get; set; }
        public string Visible { get; set; }
    }

    /// <summary>
    /// One titled group of layouts; IsVisible starts false unless it is set.
    /// </summary>
    public class Section
    {
        public string Title { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// Declared as IEnumerable, so if a lazy query is assigned here, it runs again on every
        /// enumeration.
        /// </summary>
        public IEnumerable<StackLayout> List { get; set; }
    }

    /// <summary>
    /// Wraps a sequence of Section objects; List is null until assigned.
    /// </summary>
    public class ViewModel
    {
        public IEnumerable<Section> List { get; set; }
    }

    /// <summary>
    /// One attachment record; Version, Date and the Is_ flags are strings, and Encryption_Key is
    /// held as a plain string next to the file path.
    /// </summary>
    public class AttachmentFields
    {
        public string File_ID { get; set; }
        public string File_Name { get; set; }
        public string File_Path { get; set; }
        public string Version { get; set; }
        public string User { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public string Is_Google { get; set; }
        public string Is_Office { get; set; }
        public string DriveFile_ID { get; set; }
        public string Encryption_Key { get; set; }
    }

    public class CommentFields
    {
        public string Comment_ID { get; set; }
        public string Comments { get; set; }
        public string User_Name { get; set; }
        public string Date { get; set; }
    }

    /// <summary>
    /// One table row: Row_ID and Table_Name identify it, and RowFields holds that row's
    /// FieldDetails; RowFields is null until assigned.
    /// </summary>
    public class OTMTableRowDetails
    {
        public string Row_ID { get; set; }
        public string Table_Name { get; set; }

        public List<FieldDetails> RowFields { get; set; }
    }

    /// <summary>
    /// Live controls of the main section, one list per control kind; each list is null until a
    /// caller creates it, so adding to it first needs initialisation.
    /// </summary>
    public class SectionControls
    {
        /// <summary>
        /// FOR MAIN SECTION CONTROLS
        /// </summary>
        public List<ExtendedMaterialTextField> TxtCntl { get; set; }
        /// <summary>
        /// HiddenCntl and FileCntl share the same label type, so only the list a label sits in
        /// tells the two kinds apart.
        /// </summary>
        public List<ExtendedMaterialLabel> HiddenCntl { get; set; }
        public List<ExtendedDatePicker> DtPickerCntl { get; set; }
        public List<ExtendedTimePicker> TimePickerCntl { get; set; }
        public List<ExtendedPicker> PickerCntl { get; set; }
        /// <summary>
        /// Multi-select fields are held as buttons, not pickers.
        /// </summary>
        public List<ExtendedButton> MultiSelectPickerCntl { get; set; }
        public List<ExtendedMaterialSwitch> CheckboxCntl { get; set; }
        public List<BindableRadioGroup> RadioButtonCntl { get; set; }
        public List<ExtendedEditor> EditorCntl { get; set; }
        public List<TEditorHtmlView> HTMLEditorCntl { get; set; }
        public List<ExtendedMaterialLabel> FileCntl { get; set; }
    }

    /// <summary>
    /// Same layout as SectionControls for table sections, with an extra list for signature labels.
    /// </summary>
    public class OTMControls
    {
        /// <summary>
        /// FOR OTM SECTION CONTROLS
        /// </summary>
        public List<ExtendedMaterialTextField> TxtOTMCntl { get; set; }
        public List<ExtendedMaterialLabel> HiddenOTMCntl { get; set; }
        public List<ExtendedDatePicker> DtPickerOTMCntl { get; set; }
        public List<ExtendedTimePicker> TimePickerOTMCntl { get; set; }
        public List<ExtendedPicker> PickerOTMCntl { get; set; }
        public List<ExtendedButton> MultiSelectPickerOTMCntl { get; set; }
        public List<ExtendedMaterialSwitch> CheckboxOTMCntl { get; set; }
        public List<BindableRadioGroup> RadioButtonOTMCntl { get; set; }
        public List<ExtendedEditor> EditorOTMCntl { get; set; }
        public List<TEditorHtmlView> HTMLEditorOTMCntl { get; set; }
        public List<ExtendedMaterialLabel> FileOTMCntl { get; set; }
        /// <summary>
        /// SectionControls has no list matching this one.
        /// </summary>
        public List<ExtendedMaterialLabel> SignOTMCntl { get; set; }
    }

    /// <summary>
    /// Eight fixed slots, Otm1Cntls to Otm8Cntls, each a list of OTMControls; there is no indexer,
    /// so code that picks a slot by number must map the number to a property itself, and a ninth
    /// table has no slot.
    /// </summary>
    public class TableWiseControls
    {
        public List<OTMControls> Otm1Cntls { get; set; }
        public List<OTMControls> Otm2Cntls { get; set; }
        public List<OTMControls> Otm3Cntls { get; set; }
        public List<OTMControls> Otm4Cntls { get; set; }
        public List<OTMControls> Otm5Cntls { get; set; }
        public List<OTMControls> Otm6Cntls { get; set; }
        public List<OTMControls> Otm7Cntls { get; set; }
        public List<OTMControls> Otm8Cntls { get; set; }
    }

    /// <summary>
    /// Pairs the approval status selector with its comment editor.
    /// </summary>
    public class ApprovalControls
    {
        public ButtonGroup ApprovalStatus { get; set; }
        public ExtendedEditor ApprovalComment { get; set; }
    }

    /// <summary>
    /// Gathers entered form data as strings plus three string arrays for table grids; every member
    /// is null until set.
    /// </summary>
    public class FieldValues
    {
        public string UniqueField { get; set; }
        public string UniqueVal { get; set; }
        public string UniqueFieldID { get; set; }
        public string MainSecFieldName { get; set; }
        public string MainSecFieldValue { get; set; }
        public string LargeSecFieldName { get; set; }
        public string LargeSecFieldValue { get; set; }
        public string ApprovalValue { get; set; }
        public string OTMGridId { get; set; }
        /// <summary>
        /// OTMGridFieldName, OTMGridval and OTMDelRecID are separate arrays, so nothing here keeps
        /// their lengths or order in step.
        /// </summary>
        public string[] OTMGridFieldName { get; set; }
        public string[] OTMGridval { get; set; }
        public string[] OTMDelRecID { get; set; }
        /// <summary>
        /// LatLon holds both coordinates in a single string.
        /// </summary>
        public string LatLon { get; set; }
        public string LocationAddress { get; set; }
        public string TableMainValue { get; set; }
        public string TableLarge { get; set; }
        public string TableHidden { get; set; }
        public string Lookup { get; set; }
        public string Workflow { get; set; }
        public string ApprovalID { get; set; }
        public string GroupType { get; set; }
        public string MainGroupID { get; set; }
    }

    /// <summary>
    /// Field description for lookup tables; it shares Field_Type, Data_Type and Is_Multiline with
    /// FieldDetails, all as strings.
    /// </summary>
    public class LookupTableFields
    {
        public string Field { get; set; }
        public string Field_Type { get; set; }
        public string Data_Type { get; set; }
        public string Is_Multiline { get; set; }
    }

    /// <summary>
    /// Describes one external web call tied to a field, with header, input and output keys and
    /// values all held as strings.
    /// </summary>
    public class WebAPIFields
    {
        public string ID { get; set; }
        public string Form_Load { get; set; }
        public string Field { get; set; }
        public string URL { get; set; }
        public string Valid_Output_Keys { get; set; }
        public string Header_Key { get; set; }
        public string Header_Value { get; set; }
        public string Input_Key { get; set; }
        public string Input_Value { get; set; }
        public string Output_Key { get; set; }
        public string Output_Value { get; set; }
        public string Output_Key_Field_Type { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// FromCntl starts as a fresh placeholder object rather than null, so reading it before
        /// assignment yields a non-null object that is not a control.
        /// </summary>
        public object FromCntl { get; set; } = new object();
    }

    /// <summary>
    /// Lowercase property names still deserialize from "field" or "Field", because Json.NET matches
    /// JSON keys to properties case-insensitively by default.
    /// </summary>
    public class WebApiResult
    {
        public string field { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// One record in a list: RecordIndex as a string, its name/value pairs in FieldData, and
    /// IsVisible starting false.
    /// </summary>
    public class FieldsListModel
    {
        public string RecordIndex { get; set; }
        public List<FieldModel> FieldData { get; set; }
        public bool IsVisible { get; set; }
    }

    public class FieldModel
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
    }

    /// <summary>
    /// One page of file results; the JSON "items" array fills Files, and the other keys map by
    /// name.
    /// </summary>
    public class GDriveFiles
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("nextPageToken")]
        public string NextPageToken { get; set; }

        /// <summary>
        /// NextPageToken and NextLink stay null when the JSON lacks those keys.
        /// </summary>
        [JsonProperty("nextLink")]
        public string NextLink { get; set; }

        /// <summary>
        /// A missing "incompleteSearch" key leaves this false.
        /// </summary>
        [JsonProperty("incompleteSearch")]
        public bool IncompleteSearch { get; set; }


        [JsonProperty("items")]
        public IList<GFile> Files { get; set; }
    }

    /// <summary>
    /// One file entry; ModifiedByMeDate is kept as a string, so no date parsing happens here,
    /// unlike the DateTime members of the user classes.
    /// </summary>
    public class GFile
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("alternateLink")]
        public string AlternateLink { get; set; }

        [JsonProperty("embedLink")]
        public string EmbedLink { get; set; }

        [JsonProperty("iconLink")]
        public string IconLink { get; set; }

        [JsonProperty("thumbnailLink")]
        public string ThumbnailLink { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("modifiedByMeDate")]
        public string ModifiedByMeDate { get; set; }
    }

    /// <summary>
    /// Parts of a user's name, with the same shape and JSON keys as Name.
    /// </summary>
    public class NameDetails
    {
        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }
    }

    /// <summary>
    /// One address with its primary marker, with the same shape and JSON keys as Email.
    /// </summary>
    public class EmailDetails
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("primary")]
        public bool Primary { get; set; }
    }

    /// <summary>
    /// One user record. LastLoginTime and CreationTime are DateTime, so Json.NET parses them: an
    /// absent key leaves DateTime.MinValue, and a value it cannot parse throws during
    /// deserialization.
    /// </summary>
    public class GUserDetails
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("etag")]
        public string Etag { get; set; }

        [JsonProperty("primaryEmail")]
        public string PrimaryEmail { get; set; }

        [JsonProperty("name")]
        public NameDetails Name { get; set; }

        [JsonProperty("isAdmin")]
        public bool IsAdmin { get; set; }

        [JsonProperty("isDelegatedAdmin")]
        public bool IsDelegatedAdmin { get; set; }

        [JsonProperty("lastLoginTime")]
        public DateTime LastLoginTime { get; set; }

        [JsonProperty("creationTime")]
        public DateTime CreationTime { get; set; }

        [JsonProperty("agreedToTerms")]
        public bool AgreedToTerms { get; set; }

        [JsonProperty("suspended")]
        public bool Suspended { get; set; }

        [JsonProperty("archived")]
        public bool Archived { get; set; }

        [JsonProperty("changePasswordAtNextLogin")]
        public bool ChangePasswordAtNextLogin { get; set; }

        [JsonProperty("ipWhitelisted")]
        public bool IpWhitelisted { get; set; }

        /// <summary>
        /// Each address carries its own Primary flag; nothing here ensures exactly one is true.
        /// </summary>
        [JsonProperty("emails")]
        public IList<EmailDetails> Emails { get; set; }

        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        [JsonProperty("orgUnitPath")]
        public string OrgUnitPath { get; set; }

        [JsonProperty("isMailboxSetup")]
        public bool IsMailboxSetup { get; set; }

        [JsonProperty("isEnrolledIn2Sv")]
        public bool IsEnrolledIn2Sv { get; set; }

        [JsonProperty("isEnforcedIn2Sv")]
        public bool IsEnforcedIn2Sv { get; set; }

        [JsonProperty("includeInGlobalAddressList")]
        public bool IncludeInGlobalAddressList { get; set; }

        [JsonProperty("recoveryEmail")]
        public string RecoveryEmail { get; set; }

        [JsonProperty("recoveryPhone")]
        public string RecoveryPhone { get; set; }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly, unlike the public classes around
    /// it; its Users list uses GUsers rather than GUserDetails.
    /// </summary>
    class GUsersList
    {

        
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("etag")]
        public string Etag { get; set; }

        [JsonProperty("users")]
        public List<GUsers> Users { get; set; }

    }

    public class Name
    {
        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }
    }

    public class Email
    {
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("primary")]
        public bool Primary { get; set; }
    }

    /// <summary>
    /// Uses the same JSON keys as GUserDetails plus thumbnailPhotoUrl and thumbnailPhotoEtag, with
    /// Name and Email in place of NameDetails and EmailDetails.
    /// </summary>
    public class GUsers
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("etag")]
        public string Etag { get; set; }

        [JsonProperty("primaryEmail")]
        public string PrimaryEmail { get; set; }

        [JsonProperty("name")]
        public Name Name { get; set; }

        [JsonProperty("isAdmin")]
        public bool IsAdmin { get; set; }

        [JsonProperty("isDelegatedAdmin")]
        public bool IsDelegatedAdmin { get; set; }

        [JsonProperty("lastLoginTime")]
        public DateTime LastLoginTime { get; set; }

        [JsonProperty("creationTime")]
        public DateTime CreationTime { get; set; }

        [JsonProperty("agreedToTerms")]
        public bool AgreedToTerms { get; set; }

        [JsonProperty("suspended")]
        public bool Suspended { get; set; }

        [JsonProperty("archived")]
        public bool Archived { get; set; }

        [JsonProperty("changePasswordAtNextLogin")]
        public bool ChangePasswordAtNextLogin { get; set; }

        [JsonProperty("ipWhitelisted")]
        public bool IpWhitelisted { get; set; }

        [JsonProperty("emails")]
        public IList<Email> Emails { get; set; }

        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        [JsonProperty("orgUnitPath")]
        public string OrgUnitPath { get; set; }

        [JsonProperty("isMailboxSetup")]
        public bool IsMailboxSetup { get; set; }

        [JsonProperty("isEnrolledIn2Sv")]
        public bool IsEnrolledIn2Sv { get; set; }

        [JsonProperty("isEnforcedIn2Sv")]
        public bool IsEnforcedIn2Sv { get; set; }

        [JsonProperty("includeInGlobalAddressList")]
        public bool IncludeInGlobalAddressList { get; set; }

        [JsonProperty("thumbnailPhotoUrl")]
        public string ThumbnailPhotoUrl { get; set; }

        [JsonProperty("thumbnailPhotoEtag")]
        public string ThumbnailPhotoEtag { get; set; }

        [JsonProperty("recoveryPhone")]
        public string RecoveryPhone { get; set; }

        [JsonProperty("recoveryEmail")]
        public string RecoveryEmail { get; set; }
    }

    /// <summary>
    /// Pairs a MenuItemType value with the title shown for it.
    /// </summary>
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// One inventory row; Stock is a string, so numeric comparisons need parsing first.
    /// </summary>
    public class InventoryListModel
    {
        public string Category { get; set; }
        public string Product_Type { get; set; }
        public string Product { get; set; }
        public string Product_Code { get; set; }
        public string Stock { get; set; }
    }

    public class List
    {
    }

    /// <summary>
    /// Status and Admin arrive as strings, not booleans, so callers compare text.
    /// </summary>
    public class LoggedInUserDetails
    {
        public string Status { get; set; }
        public string Admin { get; set; }
    }

    /// <summary>
    /// Folder and ParentReference are typed object, so Json.NET fills them with a JObject when the
    /// JSON holds an object, and readers must cast or query that.
    /// </summary>
    public class OneDriveItems
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string WebUrl { get; set; }
        public string Size { get; set; }
        public string LastModifiedDateTime { get; set; }
        public object Folder { get; set; }
        public object ParentReference { get; set; }
    }
}
