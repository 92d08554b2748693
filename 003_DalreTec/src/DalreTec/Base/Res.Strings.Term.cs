/*
 * Exposes short shared terms as static properties of Res.Term, each handing its "Term."-prefixed
 * key to Get whenever it is read. Many names recur with numeric suffixes or also appear in
 * Res.Command and Res.Message, yet each property owns a distinct key, so translations never cross
 * between them. Because property names here include Message, DalreTec and Type, those simple names
 * inside this class refer to the properties, which matters when code is added to it.
 */
namespace DalreTec.Base;

public static partial class Res
{
    /// <summary>
    /// Terms that appear throughout the program.
    /// </summary>
    public static class Term
    {
        /// <summary>
        /// Every property here does a fresh lookup. UI code that reads a term once and never again
        /// keeps the text of the language active at that time.
        /// </summary>
        public static string AccessRights => Get("Term.AccessRights");

        public static string Action => Get("Term.Action");

        public static string Activate => Get("Term.Activate");

        public static string ActivateRecord => Get("Term.ActivateRecord");

        /// <summary>
        /// Active, Active2 and Active3 are three separate keys. A missing Active2 shows
        /// "Term.Active2", not the text of Active.
        /// </summary>
        public static string Active => Get("Term.Active");

        public static string Active2 => Get("Term.Active2");

        public static string Active3 => Get("Term.Active3");

        /// <summary>
        /// ActiveForMe only supplies its text; no filtering happens in this property.
        /// </summary>
        public static string ActiveForMe => Get("Term.ActiveForMe");

        public static string ActiveItems => Get("Term.ActiveItems");

        public static string ActivePreSeries => Get("Term.ActivePreSeries");

        public static string ActiveProjectsOnly => Get("Term.ActiveProjectsOnly");

        public static string ActiveSeries => Get("Term.ActiveSeries");

        public static string Adaptation => Get("Term.Adaptation");

        public static string AddShape => Get("Term.AddShape");

        public static string AddToBranch => Get("Term.AddToBranch");

        public static string AddToPrintSelection => Get("Term.AddToPrintSelection");

        public static string Address => Get("Term.Address");

        /// <summary>
        /// Address2 is distinct from Address. Each needs an entry in a culture's resources or the
        /// neutral resources, or the raw key appears.
        /// </summary>
        public static string Address2 => Get("Term.Address2");

        public static string AddressUnknown => Get("Term.AddressUnknown");

        /// <summary>
        /// Term.Addresses and Command.Addresses are separate keys, so the same word can be
        /// translated differently as a term and as a command.
        /// </summary>
        public static string Addresses => Get("Term.Addresses");

        public static string All => Get("Term.All");

        public static string Amount => Get("Term.Amount");

        public static string ApprovedUntil => Get("Term.ApprovedUntil");

        public static string Area => Get("Term.Area");

        public static string Attachments => Get("Term.Attachments");

        public static string AutomaticUpdate => Get("Term.AutomaticUpdate");

        public static string Available => Get("Term.Available");

        public static string AvailableTables => Get("Term.AvailableTables");

        /// <summary>
        /// Back and Back2 resolve independently. Whether they show the same text is set by the
        /// resource files, not by this code.
        /// </summary>
        public static string Back => Get("Term.Back");

        public static string Back2 => Get("Term.Back2");

        public static string Batch => Get("Term.Batch");

        public static string BelongsToTheFollowingModule => Get("Term.BelongsToTheFollowingModule");

        public static string Belt => Get("Term.Belt");

        public static string BillingAddressDefault => Get("Term.BillingAddressDefault");

        public static string Blocked => Get("Term.Blocked");

        public static string BookedBy => Get("Term.BookedBy");

        public static string BookingDate => Get("Term.BookingDate");

        public static string BookingNo => Get("Term.BookingNo");

        public static string Both => Get("Term.Both");

        public static string CameraOptions => Get("Term.CameraOptions");

        /// <summary>
        /// Term.Cancel is not Command.Cancel, because each class looks up under its own prefix.
        /// </summary>
        public static string Cancel => Get("Term.Cancel");

        public static string CancelItem => Get("Term.CancelItem");

        public static string CancelRecord => Get("Term.CancelRecord");

        /// <summary>
        /// CancelRecord2 is looked up by its own key and never by the key of CancelRecord.
        /// </summary>
        public static string CancelRecord2 => Get("Term.CancelRecord2");

        public static string Category => Get("Term.Category");

        public static string Champion => Get("Term.Champion");

        public static string ChangePassword => Get("Term.ChangePassword");

        public static string ChangedBy => Get("Term.ChangedBy");

        public static string ChangedOn => Get("Term.ChangedOn");

        public static string Characteristics => Get("Term.Characteristics");

        public static string CheckQuarantine => Get("Term.CheckQuarantine");

        public static string Checked => Get("Term.Checked");

        public static string Chemicals => Get("Term.Chemicals");

        /// <summary>
        /// A property may be named Class because C# keywords are lowercase; the key "Term.Class" is
        /// used as written.
        /// </summary>
        public static string Class => Get("Term.Class");

        public static string CleanUpMediaFiles => Get("Term.CleanUpMediaFiles");

        public static string ClearList => Get("Term.ClearList");

        public static string ClearSelection => Get("Term.ClearSelection");

        public static string ClearUser => Get("Term.ClearUser");

        public static string Clerk => Get("Term.Clerk");

        public static string Clone => Get("Term.Clone");

        public static string CloseRecord => Get("Term.CloseRecord");

        public static string Closed => Get("Term.Closed");

        public static string Code => Get("Term.Code");

        /// <summary>
        /// Term.Comment and Command.Comment share a name but not a key.
        /// </summary>
        public static string Comment => Get("Term.Comment");

        public static string Committed => Get("Term.Committed");

        public static string Companies => Get("Term.Companies");

        public static string Company => Get("Term.Company");

        public static string CompanyNo => Get("Term.CompanyNo");

        public static string Complained => Get("Term.Complained");

        public static string Complaint => Get("Term.Complaint");

        /// <summary>
        /// Complaint2 and ComplaintNo2 add a second entry beside Complaint and ComplaintNo; the
        /// suffix only keeps the names unique.
        /// </summary>
        public static string Complaint2 => Get("Term.Complaint2");

        public static string ComplaintNo => Get("Term.ComplaintNo");

        public static string ComplaintNo2 => Get("Term.ComplaintNo2");

        public static string Complaints => Get("Term.Complaints");

        public static string Complete => Get("Term.Complete");

        public static string Compress => Get("Term.Compress");

        public static string ConfidentialCompanyInternalOnly => Get("Term.ConfidentialCompanyInternalOnly");

        public static string ConfidentialDepartmentInternalOnly => Get("Term.ConfidentialDepartmentInternalOnly");

        public static string ConfidentialPlantInternalOnly => Get("Term.ConfidentialPlantInternalOnly");

        public static string ConfigureReport => Get("Term.ConfigureReport");

        /// <summary>
        /// Term.Confirm and Message.Confirm are different entries even though the property names
        /// match.
        /// </summary>
        public static string Confirm => Get("Term.Confirm");

        /// <summary>
        /// ConfirmBooking also appears in Res.Command as "Command.ConfirmBooking", and the two can
        /// carry different wording.
        /// </summary>
        public static string ConfirmBooking => Get("Term.ConfirmBooking");

        public static string Connection => Get("Term.Connection");

        public static string Contact => Get("Term.Contact");

        public static string ContactPerson => Get("Term.ContactPerson");

        public static string Contacts => Get("Term.Contacts");

        public static string Container => Get("Term.Container");

        /// <summary>
        /// ConvertReportsToBlob supplies text only; no conversion runs here.
        /// </summary>
        public static string ConvertReportsToBlob => Get("Term.ConvertReportsToBlob");

        public static string Copy => Get("Term.Copy");

        public static string CopyItemNo => Get("Term.CopyItemNo");

        /// <summary>
        /// CopyItemNo and CopyItemNumber are two separate keys despite their near-identical names.
        /// </summary>
        public static string CopyItemNumber => Get("Term.CopyItemNumber");

        public static string CopyTable => Get("Term.CopyTable");

        public static string Country => Get("Term.Country");

        public static string CountryCode => Get("Term.CountryCode");

        public static string CoverLetter => Get("Term.CoverLetter");

        /// <summary>
        /// Term.Create has the same name as Command.Create but its own key.
        /// </summary>
        public static string Create => Get("Term.Create");

        public static string CreateCompany => Get("Term.CreateCompany");

        public static string CreateComplaint => Get("Term.CreateComplaint");

        public static string CreateItemInMasterData => Get("Term.CreateItemInMasterData");

        public static string CreateNewInspection => Get("Term.CreateNewInspection");

        public static string CreateNewItem => Get("Term.CreateNewItem");

        public static string CreateReport => Get("Term.CreateReport");

        public static string CreateRevision => Get("Term.CreateRevision");

        public static string CreateTranslationFile => Get("Term.CreateTranslationFile");

        public static string Created => Get("Term.Created");

        public static string CreatedBy => Get("Term.CreatedBy");

        /// <summary>
        /// CreatedBy2 resolves only "Term.CreatedBy2". Switching a screen between the two texts
        /// means changing the property it reads.
        /// </summary>
        public static string CreatedBy2 => Get("Term.CreatedBy2");

        public static string CreatedFor => Get("Term.CreatedFor");

        public static string CreatedOn => Get("Term.CreatedOn");

        public static string Creator => Get("Term.Creator");

        public static string CriticalRedYellow => Get("Term.CriticalRedYellow");

        public static string Customer => Get("Term.Customer");

        public static string CustomerNo => Get("Term.CustomerNo");

        /// <summary>
        /// CustomerNo2 and CustomerNo are looked up separately. If no culture has a resource for
        /// CustomerNo2, the text shown is "Term.CustomerNo2".
        /// </summary>
        public static string CustomerNo2 => Get("Term.CustomerNo2");

        public static string CustomerRev => Get("Term.CustomerRev");

        public static string CustomerStatus => Get("Term.CustomerStatus");

        /// <summary>
        /// DMRs is used unchanged as the key suffix, letter case included.
        /// </summary>
        public static string DMRs => Get("Term.DMRs");

        public static string Dashboard => Get("Term.Dashboard");

        public static string Data => Get("Term.Data");

        public static string DataTransferProtocol => Get("Term.DataTransferProtocol");

        public static string DataType => Get("Term.DataType");

        /// <summary>
        /// Database, DatabaseActions, DatabasePath and DatabaseTools only provide wording; none of
        /// them reads a path or touches a database.
        /// </summary>
        public static string Database => Get("Term.Database");

        public static string DatabaseActions => Get("Term.DatabaseActions");

        public static string DatabasePath => Get("Term.DatabasePath");

        public static string DatabaseTools => Get("Term.DatabaseTools");

        public static string Date => Get("Term.Date");

        public static string DateFrom => Get("Term.DateFrom");

        public static string DateTo => Get("Term.DateTo");

        public static string DeactivateExistingSupplier => Get("Term.DeactivateExistingSupplier");

        public static string Default => Get("Term.Default");

        public static string DeleteEntry => Get("Term.DeleteEntry");

        /// <summary>
        /// DeleteEntry2 uses its own key, so removing or renaming the resource for DeleteEntry does
        /// not affect it.
        /// </summary>
        public static string DeleteEntry2 => Get("Term.DeleteEntry2");

        public static string DeleteHistoricalProject => Get("Term.DeleteHistoricalProject");

        /// <summary>
        /// DeleteRecord, DeleteEntry and DeleteHistoricalProject only supply text; reading them
        /// deletes nothing.
        /// </summary>
        public static string DeleteRecord => Get("Term.DeleteRecord");

        public static string Delivered => Get("Term.Delivered");

        public static string Deliveries => Get("Term.Deliveries");

        public static string DeliveryAddressDefault => Get("Term.DeliveryAddressDefault");

        public static string DeliveryDetail => Get("Term.DeliveryDetail");

        public static string DeliveryNoteNo => Get("Term.DeliveryNoteNo");

        public static string DeliveryQuantity => Get("Term.DeliveryQuantity");

        public static string Description => Get("Term.Description");

        /// <summary>
        /// Description2 is distinct from Description and from DescriptionEnglish.
        /// DescriptionEnglish is still resolved in the current UI culture like every other entry,
        /// since Get passes no culture.
        /// </summary>
        public static string Description2 => Get("Term.Description2");

        public static string DescriptionEnglish => Get("Term.DescriptionEnglish");

        public static string DetachFromBranch => Get("Term.DetachFromBranch");

        public static string Details => Get("Term.Details");

        public static string DeviationApprovalNo => Get("Term.DeviationApprovalNo");

        public static string Direction => Get("Term.Direction");

        public static string Discipline => Get("Term.Discipline");

        public static string DisconnectTool => Get("Term.DisconnectTool");

        public static string Display => Get("Term.Display");

        public static string DisplayActions => Get("Term.DisplayActions");

        public static string DocumentType => Get("Term.DocumentType");

        public static string Documents => Get("Term.Documents");

        public static string Done => Get("Term.Done");

        /// <summary>
        /// Duplicate shares its name with Command.Duplicate but reads "Term.Duplicate".
        /// </summary>
        public static string Duplicate => Get("Term.Duplicate");

        public static string DuplicateEntry => Get("Term.DuplicateEntry");

        public static string DuplicateRecord => Get("Term.DuplicateRecord");

        public static string EMail => Get("Term.EMail");

        public static string ESDProtection => Get("Term.ESDProtection");

        public static string EditBeforeSending => Get("Term.EditBeforeSending");

        public static string EditContainer => Get("Term.EditContainer");

        public static string EditEntry => Get("Term.EditEntry");

        public static string EditExternal => Get("Term.EditExternal");

        public static string EditHyperlink => Get("Term.EditHyperlink");

        public static string EditInspection => Get("Term.EditInspection");

        /// <summary>
        /// Term.EditItem and Command.EditItem are separate entries, so changing the wording of one
        /// leaves the other as it was.
        /// </summary>
        public static string EditItem => Get("Term.EditItem");

        public static string EditTools => Get("Term.EditTools");

        public static string EditUser => Get("Term.EditUser");

        public static string Editor => Get("Term.Editor");

        public static string EmptyWeight => Get("Term.EmptyWeight");

        public static string EnterReference => Get("Term.EnterReference");

        public static string Entry => Get("Term.Entry");

        public static string Error => Get("Term.Error");

        public static string ErrorDescription => Get("Term.ErrorDescription");

        public static string ErrorNo => Get("Term.ErrorNo");

        public static string EscalationLevel => Get("Term.EscalationLevel");

        public static string Events => Get("Term.Events");

        public static string Example => Get("Term.Example");

        public static string ExcelEditor => Get("Term.ExcelEditor");

        public static string ExpandArea => Get("Term.ExpandArea");

        public static string ExternalItemName => Get("Term.ExternalItemName");

        public static string ExternalItemNo => Get("Term.ExternalItemNo");

        /// <summary>
        /// ExternalPartNo exists here and in Res.Message under different keys, so the two texts are
        /// kept up separately.
        /// </summary>
        public static string ExternalPartNo => Get("Term.ExternalPartNo");

        public static string EyeProtection => Get("Term.EyeProtection");

        public static string Faulty => Get("Term.Faulty");

        public static string Favorites => Get("Term.Favorites");

        public static string FavoritesWereReset => Get("Term.FavoritesWereReset");

        public static string Fax => Get("Term.Fax");

        public static string Field => Get("Term.Field");

        public static string Filter => Get("Term.Filter");

        /// <summary>
        /// Filter and Filter2 are resolved separately, and each returns its own key when
        /// untranslated.
        /// </summary>
        public static string Filter2 => Get("Term.Filter2");

        public static string FiscalMonth => Get("Term.FiscalMonth");

        public static string Folder => Get("Term.Folder");

        public static string FootProtection => Get("Term.FootProtection");

        public static string Footer => Get("Term.Footer");

        public static string Forename => Get("Term.Forename");

        public static string Format => Get("Term.Format");

        /// <summary>
        /// Found and Free each resolve their own key. As with every entry here, a culture without
        /// the entry falls back to its parent culture's text before the key itself is shown.
        /// </summary>
        public static string Found => Get("Term.Found");

        public static string Free => Get("Term.Free");

        public static string Frequency => Get("Term.Frequency");

        /// <summary>
        /// Inside Term the simple name DalreTec refers to this property, not to the namespace. Code
        /// added to this class that needs the namespace must write global::DalreTec.
        /// </summary>
        public static string DalreTec => Get("Term.DalreTec");

        public static string DalreTecAutomotiveQuarantine => Get("Term.DalreTecAutomotiveQuarantine");

        public static string General => Get("Term.General");

        public static string GeneralSettings => Get("Term.GeneralSettings");

        public static string Grid => Get("Term.Grid");

        public static string Group => Get("Term.Group");

        /// <summary>
        /// DalretecCameraSnap and DalreTecAutomotiveQuarantine differ in letter case after "Dalre",
        /// and their keys keep that case. Lookups are case-sensitive, so resource entries must
        /// match exactly.
        /// </summary>
        public static string DalretecCameraSnap => Get("Term.DalretecCameraSnap");

        public static string HandProtection => Get("Term.HandProtection");

        /// <summary>
        /// Hashcode is only a localized term and has no link to GetHashCode.
        /// </summary>
        public static string Hashcode => Get("Term.Hashcode");

        public static string HeaderData => Get("Term.HeaderData");

        public static string Height => Get("Term.Height");

        /// <summary>
        /// HidePasswords provides a label and stores no password.
        /// </summary>
        public static string HidePasswords => Get("Term.HidePasswords");

        public static string History => Get("Term.History");

        public static string Hours => Get("Term.Hours");

        public static string ID => Get("Term.ID");

        public static string IPPM => Get("Term.IPPM");

        /// <summary>
        /// IRISShow4D, IRISShow8D and IRISShowSMRR keep their letters in the key exactly as
        /// written, and each is resolved separately.
        /// </summary>
        public static string IRISShow4D => Get("Term.IRISShow4D");

        public static string IRISShow8D => Get("Term.IRISShow8D");

        public static string IRISShowSMRR => Get("Term.IRISShowSMRR");

        public static string ImageCreatedSuccessfully => Get("Term.ImageCreatedSuccessfully");

        public static string ImageDescription => Get("Term.ImageDescription");

        public static string ImageStorageLocation => Get("Term.ImageStorageLocation");

        public static string ImportData => Get("Term.ImportData");

        public static string ImportMissingImages => Get("Term.ImportMissingImages");

        public static string ImportPPAPItems => Get("Term.ImportPPAPItems");

        public static string Imported => Get("Term.Imported");

        public static string IndexFields => Get("Term.IndexFields");

        public static string Info => Get("Term.Info");

        public static string InsertItem => Get("Term.InsertItem");

        public static string Inspection => Get("Term.Inspection");

        public static string InspectionCharacteristic => Get("Term.InspectionCharacteristic");

        public static string InspectionDate => Get("Term.InspectionDate");

        public static string Inspections => Get("Term.Inspections");

        public static string InternalNo => Get("Term.InternalNo");

        public static string InternalRev => Get("Term.InternalRev");

        public static string InvoiceDetail => Get("Term.InvoiceDetail");

        public static string InvoiceType => Get("Term.InvoiceType");

        public static string Invoices => Get("Term.Invoices");

        public static string Item => Get("Term.Item");

        /// <summary>
        /// Item and Item2 use separate entries, and neither falls back to the other.
        /// </summary>
        public static string Item2 => Get("Term.Item2");

        public static string ItemName => Get("Term.ItemName");

        public static string ItemNo => Get("Term.ItemNo");

        public static string Items => Get("Term.Items");

        public static string JCSLS => Get("Term.JCSLS");

        public static string Kind => Get("Term.Kind");

        public static string LabelPrinter => Get("Term.LabelPrinter");

        /// <summary>
        /// Language supplies the word for the setting. The active language itself is set by
        /// SetLanguage, which this property does not call.
        /// </summary>
        public static string Language => Get("Term.Language");

        /// <summary>
        /// Last365Days, Last60Days and Last7Days only label choices; no date range is computed
        /// here.
        /// </summary>
        public static string Last365Days => Get("Term.Last365Days");

        public static string Last60Days => Get("Term.Last60Days");

        public static string Last7Days => Get("Term.Last7Days");

        public static string Length => Get("Term.Length");

        /// <summary>
        /// Length2 reads "Term.Length2", so each translated culture needs text for it and for
        /// Length separately.
        /// </summary>
        public static string Length2 => Get("Term.Length2");

        public static string LogIn => Get("Term.LogIn");

        public static string LogInAutomatically => Get("Term.LogInAutomatically");

        public static string LogOut => Get("Term.LogOut");

        public static string MachineName => Get("Term.MachineName");

        public static string MachineNo => Get("Term.MachineNo");

        public static string Mail => Get("Term.Mail");

        public static string MailAddress => Get("Term.MailAddress");

        /// <summary>
        /// MailAddress2 has its own key beside MailAddress and EMail.
        /// </summary>
        public static string MailAddress2 => Get("Term.MailAddress2");

        public static string ManageQuarantine => Get("Term.ManageQuarantine");

        public static string Master => Get("Term.Master");

        public static string MasterFields => Get("Term.MasterFields");

        public static string Media => Get("Term.Media");

        public static string MediaEditor => Get("Term.MediaEditor");

        public static string MediaHintDialog => Get("Term.MediaHintDialog");

        /// <summary>
        /// Inside Term the simple name Message means this property, so code placed in this class
        /// must write Res.Message to reach the message class.
        /// </summary>
        public static string Message => Get("Term.Message");

        public static string MessageStructure => Get("Term.MessageStructure");

        public static string Messages => Get("Term.Messages");

        public static string Method => Get("Term.Method");

        public static string Mirror => Get("Term.Mirror");

        public static string Module => Get("Term.Module");

        /// <summary>
        /// Module2 is separate from Module and ModuleName.
        /// </summary>
        public static string Module2 => Get("Term.Module2");

        public static string ModuleName => Get("Term.ModuleName");

        /// <summary>
        /// Move, MoveDown and MoveUp supply wording only; no ordering logic lives here.
        /// </summary>
        public static string Move => Get("Term.Move");

        public static string MoveDown => Get("Term.MoveDown");

        public static string MoveUp => Get("Term.MoveUp");

        public static string Multiplier => Get("Term.Multiplier");

        /// <summary>
        /// Names that start with N before 4D or 8D keep that letter in their keys, as in
        /// "Term.N4DExpectedOn".
        /// </summary>
        public static string N4DExpectedOn => Get("Term.N4DExpectedOn");

        public static string N4DReceivedOn => Get("Term.N4DReceivedOn");

        public static string N8DExpectedOn => Get("Term.N8DExpectedOn");

        public static string N8DLate => Get("Term.N8DLate");

        public static string N8DMissing => Get("Term.N8DMissing");

        public static string N8DRating => Get("Term.N8DRating");

        public static string N8DReceivedOn => Get("Term.N8DReceivedOn");

        public static string NOK => Get("Term.NOK");

        /// <summary>
        /// NOK and NOK2 are two different keys.
        /// </summary>
        public static string NOK2 => Get("Term.NOK2");

        public static string Name => Get("Term.Name");

        /// <summary>
        /// Name2 is looked up on its own, apart from Name.
        /// </summary>
        public static string Name2 => Get("Term.Name2");

        public static string NetworkFolder => Get("Term.NetworkFolder");

        public static string New => Get("Term.New");

        public static string NewContainer => Get("Term.NewContainer");

        public static string NewGroup => Get("Term.NewGroup");

        public static string NewPassword => Get("Term.NewPassword");

        public static string NewProcess => Get("Term.NewProcess");

        public static string NewProductRelease => Get("Term.NewProductRelease");

        public static string NewProgram => Get("Term.NewProgram");

        public static string NextDate => Get("Term.NextDate");

        /// <summary>
        /// Term.No is separate from Command.No. Both are read at each access and may differ per
        /// language.
        /// </summary>
        public static string No => Get("Term.No");

        public static string NoRatingAvailable => Get("Term.NoRatingAvailable");

        public static string NoRestriction => Get("Term.NoRestriction");

        public static string NoRestrictions => Get("Term.NoRestrictions");

        public static string NoStatus => Get("Term.NoStatus");

        public static string Note => Get("Term.Note");

        public static string Number => Get("Term.Number");

        /// <summary>
        /// OK and Ok below differ only in case. Resource keys match case-sensitively by default, so
        /// "Term.OK" and "Term.Ok" are two entries and each needs its own text.
        /// </summary>
        public static string OK => Get("Term.OK");

        public static string OTH => Get("Term.OTH");

        /// <summary>
        /// Ok reads "Term.Ok". A resource file that contains only "Term.OK" leaves this property
        /// showing its raw key.
        /// </summary>
        public static string Ok => Get("Term.Ok");

        public static string OnlySelected => Get("Term.OnlySelected");

        public static string Open => Get("Term.Open");

        public static string Open2 => Get("Term.Open2");

        /// <summary>
        /// Open, Open2 and Open3 are three keys whose texts come only from the resources.
        /// </summary>
        public static string Open3 => Get("Term.Open3");

        public static string OpenBooking => Get("Term.OpenBooking");

        public static string OpenCustomer => Get("Term.OpenCustomer");

        /// <summary>
        /// OpenIRIS, OpenPE, OpenPLM and OpenPM keep their capitals in the keys exactly as written.
        /// </summary>
        public static string OpenIRIS => Get("Term.OpenIRIS");

        public static string OpenOrderNumberOngoingReorder => Get("Term.OpenOrderNumberOngoingReorder");

        public static string OpenOrderNumbers => Get("Term.OpenOrderNumbers");

        public static string OpenPE => Get("Term.OpenPE");

        public static string OpenPLM => Get("Term.OpenPLM");

        public static string OpenPM => Get("Term.OpenPM");

        public static string OpenShipping => Get("Term.OpenShipping");

        public static string OpenSupplier => Get("Term.OpenSupplier");

        public static string OrderNo => Get("Term.OrderNo");

        public static string Orderer => Get("Term.Orderer");

        public static string Orders => Get("Term.Orders");

        public static string Origin => Get("Term.Origin");

        public static string Overdue => Get("Term.Overdue");

        public static string PEAddress => Get("Term.PEAddress");

        public static string PLMAddress => Get("Term.PLMAddress");

        public static string PanelView => Get("Term.PanelView");

        public static string PartDescription => Get("Term.PartDescription");

        public static string PartName => Get("Term.PartName");

        public static string PartNo => Get("Term.PartNo");

        public static string PartNoSupplier => Get("Term.PartNoSupplier");

        public static string PartRevision => Get("Term.PartRevision");

        public static string PartTracking => Get("Term.PartTracking");

        public static string Password => Get("Term.Password");

        public static string Password2 => Get("Term.Password2");

        /// <summary>
        /// Password, Password2 and Password3 are label texts; none of them holds or checks a
        /// password.
        /// </summary>
        public static string Password3 => Get("Term.Password3");

        public static string PasswordChangedSuccessfully => Get("Term.PasswordChangedSuccessfully");

        public static string PasswordForSending => Get("Term.PasswordForSending");

        public static string PasswordToOpen => Get("Term.PasswordToOpen");

        public static string Perf => Get("Term.Perf");

        /// <summary>
        /// Perf and Perf3M are separate from Performance, and each reads its own key.
        /// </summary>
        public static string Perf3M => Get("Term.Perf3M");

        public static string Performance => Get("Term.Performance");

        public static string Phone => Get("Term.Phone");

        public static string Photo => Get("Term.Photo");

        public static string PhotoWasRemoved => Get("Term.PhotoWasRemoved");

        public static string Port => Get("Term.Port");

        public static string Pos => Get("Term.Pos");

        public static string Price => Get("Term.Price");

        public static string Print => Get("Term.Print");

        public static string Priority => Get("Term.Priority");

        public static string PriorityOILFromMedium => Get("Term.PriorityOILFromMedium");

        public static string Processes => Get("Term.Processes");

        public static string Product => Get("Term.Product");

        public static string Program => Get("Term.Program");

        public static string ProgramEditor => Get("Term.ProgramEditor");

        public static string Programs => Get("Term.Programs");

        public static string Projects => Get("Term.Projects");

        public static string Protocol => Get("Term.Protocol");

        public static string Protocols => Get("Term.Protocols");

        public static string PurchaseNo => Get("Term.PurchaseNo");

        /// <summary>
        /// PurchaseNo and PurchaseNr are two distinct keys, so changing one translation does not
        /// change the other.
        /// </summary>
        public static string PurchaseNr => Get("Term.PurchaseNr");

        public static string QualificationRequired => Get("Term.QualificationRequired");

        public static string Quality => Get("Term.Quality");

        public static string Quantity => Get("Term.Quantity");

        public static string Quantity2 => Get("Term.Quantity2");

        public static string Quantity3 => Get("Term.Quantity3");

        /// <summary>
        /// Quantity through Quantity4 are four independent keys; the suffix has no link to any
        /// value.
        /// </summary>
        public static string Quantity4 => Get("Term.Quantity4");

        public static string QuarantineOverview => Get("Term.QuarantineOverview");

        /// <summary>
        /// REP, RPPM and RTV are used as key suffixes letter for letter.
        /// </summary>
        public static string REP => Get("Term.REP");

        public static string RPPM => Get("Term.RPPM");

        public static string RTV => Get("Term.RTV");

        public static string RatingDetails => Get("Term.RatingDetails");

        public static string ReSort => Get("Term.ReSort");

        public static string Reason => Get("Term.Reason");

        public static string ReceiptOn => Get("Term.ReceiptOn");

        public static string ReceiptStatus => Get("Term.ReceiptStatus");

        public static string ReceivedOn => Get("Term.ReceivedOn");

        public static string Recipient => Get("Term.Recipient");

        public static string RecipientList => Get("Term.RecipientList");

        public static string RecreateAllMediaIcons => Get("Term.RecreateAllMediaIcons");

        public static string Reference => Get("Term.Reference");

        public static string ReferenceNo => Get("Term.ReferenceNo");

        /// <summary>
        /// ReferenceNo2 has its own entry beside ReferenceNo.
        /// </summary>
        public static string ReferenceNo2 => Get("Term.ReferenceNo2");

        public static string References => Get("Term.References");

        public static string Relation => Get("Term.Relation");

        public static string Release => Get("Term.Release");

        /// <summary>
        /// Release2 is distinct from Release, ReleaseDate and the other Release entries.
        /// </summary>
        public static string Release2 => Get("Term.Release2");

        public static string ReleaseDate => Get("Term.ReleaseDate");

        public static string ReleaseStatus => Get("Term.ReleaseStatus");

        public static string ReleasedOn => Get("Term.ReleasedOn");

        public static string Releases => Get("Term.Releases");

        public static string RememberPassword => Get("Term.RememberPassword");

        public static string RememberUser => Get("Term.RememberUser");

        public static string Remove => Get("Term.Remove");

        public static string RemoveExistingPrograms => Get("Term.RemoveExistingPrograms");

        public static string RemoveFromThisCompany => Get("Term.RemoveFromThisCompany");

        public static string RemoveItem => Get("Term.RemoveItem");

        public static string RemovePhoto => Get("Term.RemovePhoto");

        public static string RepeatNewPassword => Get("Term.RepeatNewPassword");

        public static string Replaces => Get("Term.Replaces");

        public static string ReportSentSuccessfully => Get("Term.ReportSentSuccessfully");

        public static string ReportedBy => Get("Term.ReportedBy");

        public static string ReportedOn => Get("Term.ReportedOn");

        /// <summary>
        /// Term.Reports also exists as Command.Reports under another key.
        /// </summary>
        public static string Reports => Get("Term.Reports");

        public static string RequalificationDue => Get("Term.RequalificationDue");

        public static string RequalificationDueSoon => Get("Term.RequalificationDueSoon");

        public static string RequalifiedOn => Get("Term.RequalifiedOn");

        public static string Reset => Get("Term.Reset");

        public static string ResetBooking => Get("Term.ResetBooking");

        public static string ResetPassword => Get("Term.ResetPassword");

        public static string ResetPrintSelection => Get("Term.ResetPrintSelection");

        public static string ResetShipping => Get("Term.ResetShipping");

        public static string ResizeOversizedPictures => Get("Term.ResizeOversizedPictures");

        public static string Resume => Get("Term.Resume");

        public static string Rev => Get("Term.Rev");

        public static string ReverseCancellation => Get("Term.ReverseCancellation");

        public static string Revision => Get("Term.Revision");

        /// <summary>
        /// SMRRs, SQL, SQLQuery and SRT are plain label lookups; SQL and SQLQuery run no query.
        /// </summary>
        public static string SMRRs => Get("Term.SMRRs");

        public static string SQL => Get("Term.SQL");

        public static string SQLQuery => Get("Term.SQLQuery");

        public static string SRT => Get("Term.SRT");

        public static string SafeStart => Get("Term.SafeStart");

        /// <summary>
        /// SaveInDatabase, SaveOnSend and SaveRecord only supply wording; reading them saves
        /// nothing.
        /// </summary>
        public static string SaveInDatabase => Get("Term.SaveInDatabase");

        public static string SaveOnSend => Get("Term.SaveOnSend");

        public static string SaveRecord => Get("Term.SaveRecord");

        public static string Saved => Get("Term.Saved");

        public static string SearchTerm => Get("Term.SearchTerm");

        /// <summary>
        /// SearchTerm and SearchText are separate keys with separate translations.
        /// </summary>
        public static string SearchText => Get("Term.SearchText");

        public static string SelectAll => Get("Term.SelectAll");

        public static string SelectChampion => Get("Term.SelectChampion");

        public static string SelectError => Get("Term.SelectError");

        public static string SelectImage => Get("Term.SelectImage");

        public static string SelectProgram => Get("Term.SelectProgram");

        public static string SelectStation => Get("Term.SelectStation");

        public static string Selection => Get("Term.Selection");

        public static string Send => Get("Term.Send");

        public static string SendAndReceive => Get("Term.SendAndReceive");

        public static string SendAttachments => Get("Term.SendAttachments");

        public static string SendInternal => Get("Term.SendInternal");

        public static string SendTestString => Get("Term.SendTestString");

        public static string SendToAll => Get("Term.SendToAll");

        public static string SendToCompanies => Get("Term.SendToCompanies");

        public static string SendToOthers => Get("Term.SendToOthers");

        public static string Sequence => Get("Term.Sequence");

        public static string SequenceNo => Get("Term.SequenceNo");

        public static string ServerAddress => Get("Term.ServerAddress");

        public static string ServiceProvider => Get("Term.ServiceProvider");

        public static string SetDisplay => Get("Term.SetDisplay");

        /// <summary>
        /// Term.Settings differs from Command.Settings and Command.Settings2, so there are three
        /// separate entries.
        /// </summary>
        public static string Settings => Get("Term.Settings");

        public static string Shapes => Get("Term.Shapes");

        public static string Shift => Get("Term.Shift");

        public static string Shipping => Get("Term.Shipping");

        public static string ShippingAddress => Get("Term.ShippingAddress");

        public static string ShippingDate => Get("Term.ShippingDate");

        public static string ShippingInfo => Get("Term.ShippingInfo");

        /// <summary>
        /// ShippingInfo and ShippingInformation are separate keys despite their similar names.
        /// </summary>
        public static string ShippingInformation => Get("Term.ShippingInformation");

        public static string ShortDescription => Get("Term.ShortDescription");

        public static string Show => Get("Term.Show");

        public static string ShowActiveOnly => Get("Term.ShowActiveOnly");

        public static string ShowImage => Get("Term.ShowImage");

        public static string Size => Get("Term.Size");

        public static string SnapCam => Get("Term.SnapCam");

        public static string Sorting => Get("Term.Sorting");

        public static string SoundQuality => Get("Term.SoundQuality");

        public static string Start => Get("Term.Start");

        public static string StartCommands => Get("Term.StartCommands");

        public static string Station => Get("Term.Station");

        public static string StationIfRequired => Get("Term.StationIfRequired");

        public static string Stations => Get("Term.Stations");

        public static string Status => Get("Term.Status");

        public static string Stop => Get("Term.Stop");

        public static string StopCommands => Get("Term.StopCommands");

        public static string SubjectText => Get("Term.SubjectText");

        public static string Suffix => Get("Term.Suffix");

        public static string Supplier => Get("Term.Supplier");

        public static string SupplierNo => Get("Term.SupplierNo");

        public static string SupplierStatus => Get("Term.SupplierStatus");

        public static string Surname => Get("Term.Surname");

        /// <summary>
        /// SystemLanguage gives only the text. The fallback to the installed UI language happens in
        /// SetLanguage when it gets an empty value.
        /// </summary>
        public static string SystemLanguage => Get("Term.SystemLanguage");

        public static string TabView => Get("Term.TabView");

        public static string Table => Get("Term.Table");

        public static string TakeOverEntireStock => Get("Term.TakeOverEntireStock");

        public static string TakePhoto => Get("Term.TakePhoto");

        public static string TargetDate => Get("Term.TargetDate");

        public static string Tax => Get("Term.Tax");

        /// <summary>
        /// TemplateOptionalJson supplies text only; no JSON is read here.
        /// </summary>
        public static string TemplateOptionalJson => Get("Term.TemplateOptionalJson");

        public static string TemplateWasDeleted => Get("Term.TemplateWasDeleted");

        public static string Theme => Get("Term.Theme");

        public static string Title => Get("Term.Title");

        public static string Tools => Get("Term.Tools");

        /// <summary>
        /// Tools2 reads its own key apart from Tools.
        /// </summary>
        public static string Tools2 => Get("Term.Tools2");

        public static string Total => Get("Term.Total");

        public static string TotalInclTax => Get("Term.TotalInclTax");

        public static string Tracking => Get("Term.Tracking");

        public static string TrackingNo => Get("Term.TrackingNo");

        public static string TreeView => Get("Term.TreeView");

        public static string TrustLevel => Get("Term.TrustLevel");

        /// <summary>
        /// Inside Term the simple name Type refers to this property, not to System.Type. Code added
        /// here that needs the reflection type must qualify it.
        /// </summary>
        public static string Type => Get("Term.Type");

        public static string Type2 => Get("Term.Type2");

        public static string UnitPrice => Get("Term.UnitPrice");

        public static string Units => Get("Term.Units");

        public static string Unknown => Get("Term.Unknown");

        public static string UnloadingPoint => Get("Term.UnloadingPoint");

        public static string Update => Get("Term.Update");

        /// <summary>
        /// Update2 is separate from Update and the other Update entries.
        /// </summary>
        public static string Update2 => Get("Term.Update2");

        public static string UpdateItemMasterData => Get("Term.UpdateItemMasterData");

        /// <summary>
        /// UpdateOlderThan1Week only provides wording; no age is compared here.
        /// </summary>
        public static string UpdateOlderThan1Week => Get("Term.UpdateOlderThan1Week");

        public static string Url => Get("Term.Url");

        public static string User => Get("Term.User");

        public static string User2 => Get("Term.User2");

        /// <summary>
        /// User, User2 and User3 are three keys, and Message.User is a fourth.
        /// </summary>
        public static string User3 => Get("Term.User3");

        public static string UserDialog => Get("Term.UserDialog");

        public static string UserIsAdministrator => Get("Term.UserIsAdministrator");

        public static string UserName => Get("Term.UserName");

        /// <summary>
        /// UserName2 is resolved apart from UserName.
        /// </summary>
        public static string UserName2 => Get("Term.UserName2");

        public static string UserType => Get("Term.UserType");

        public static string UsersAndAccessRights => Get("Term.UsersAndAccessRights");

        public static string VIN => Get("Term.VIN");

        /// <summary>
        /// VIN and VINNr are two distinct entries.
        /// </summary>
        public static string VINNr => Get("Term.VINNr");

        public static string Value => Get("Term.Value");

        /// <summary>
        /// Value2 has a separate key from Value.
        /// </summary>
        public static string Value2 => Get("Term.Value2");

        public static string Version => Get("Term.Version");

        public static string VideoCompression => Get("Term.VideoCompression");

        /// <summary>
        /// Term.VideoCompressor and Command.VideoCompressor use separate keys.
        /// </summary>
        public static string VideoCompressor => Get("Term.VideoCompressor");

        public static string Visible => Get("Term.Visible");

        public static string Visualize => Get("Term.Visualize");

        public static string WarningsPresent => Get("Term.WarningsPresent");

        public static string Web => Get("Term.Web");

        public static string Weight => Get("Term.Weight");

        public static string Width => Get("Term.Width");

        public static string WorkStep => Get("Term.WorkStep");

        public static string WorkSteps => Get("Term.WorkSteps");

        public static string Workplace => Get("Term.Workplace");

        /// <summary>
        /// A new term needs a property with a "Term."-prefixed key and a matching entry in the
        /// Strings resources; otherwise Get returns the key itself.
        /// </summary>
        public static string WriteOffOrCorrect => Get("Term.WriteOffOrCorrect");
    }
}
