/*
 * Exposes the program's message texts as static properties of Res.Message, each a one-line call to
 * Get with a "Message."-prefixed key. Lookups go through the shared ResourceManager in the current
 * UI culture and fall back through parent cultures to the neutral resources. Only when no resource
 * holds the key is the key string itself returned, so none of these properties ever yields null.
 */
namespace DalreTec.Base;

public static partial class Res
{
    /// <summary>
    /// Messages that appear throughout the program.
    /// </summary>
    public static class Message
    {
        /// <summary>
        /// In this class the key suffix always equals the property name, so searching for a
        /// property name finds its resource entry.
        /// </summary>
        public static string ACancelledOrClosedItem => Get("Message.ACancelledOrClosedItem");

        public static string AFolderThatStillHas => Get("Message.AFolderThatStillHas");

        public static string ANewRatingCanOnly => Get("Message.ANewRatingCanOnly");

        public static string ATemplateWithThisName => Get("Message.ATemplateWithThisName");

        /// <summary>
        /// ATemporaryPasswordWasSent only supplies text; it neither sends nor creates anything.
        /// </summary>
        public static string ATemporaryPasswordWasSent => Get("Message.ATemporaryPasswordWasSent");

        /// <summary>
        /// ActionCompleted is resolved at each read. A message built before a language switch keeps
        /// the old text, while later reads use the new one.
        /// </summary>
        public static string ActionCompleted => Get("Message.ActionCompleted");

        public static string ActivateSelectedError => Get("Message.ActivateSelectedError");

        public static string ActiveStationsCannotSimplyBe => Get("Message.ActiveStationsCannotSimplyBe");

        public static string AnErrorThatIsUsed => Get("Message.AnErrorThatIsUsed");

        public static string AnOpenRevisionAlreadyExists => Get("Message.AnOpenRevisionAlreadyExists");

        /// <summary>
        /// AnOpenRevisionAlreadyExists2 is its own key and does not fall back to
        /// AnOpenRevisionAlreadyExists when its entry is missing.
        /// </summary>
        public static string AnOpenRevisionAlreadyExists2 => Get("Message.AnOpenRevisionAlreadyExists2");

        public static string ApplyChangesAndClose => Get("Message.ApplyChangesAndClose");

        public static string AreYouSureYouWant => Get("Message.AreYouSureYouWant");

        public static string AtLeastOne8DReport => Get("Message.AtLeastOne8DReport");

        /// <summary>
        /// Message.CancelItem and Term.CancelItem are separate keys, so the two texts can differ in
        /// each language.
        /// </summary>
        public static string CancelItem => Get("Message.CancelItem");

        public static string ChangingTheSupplierCanHave => Get("Message.ChangingTheSupplierCanHave");

        public static string CompaniesCannotBeDeletedPlease => Get("Message.CompaniesCannotBeDeletedPlease");

        public static string ComplaintsAreNotDeletedPlease => Get("Message.ComplaintsAreNotDeletedPlease");

        /// <summary>
        /// Message.Confirm is not the same entry as Term.Confirm, so a translation added under one
        /// does not serve the other.
        /// </summary>
        public static string Confirm => Get("Message.Confirm");

        public static string CopyTheCurrentAreaAnd => Get("Message.CopyTheCurrentAreaAnd");

        public static string CreateANewDisciplineArea => Get("Message.CreateANewDisciplineArea");

        public static string CreateNewRecord => Get("Message.CreateNewRecord");

        public static string CreateNewRevisionOf => Get("Message.CreateNewRevisionOf");

        public static string DatabaseErrorTheFileCould => Get("Message.DatabaseErrorTheFileCould");

        public static string DeactivateSelectedError => Get("Message.DeactivateSelectedError");

        public static string DeleteTheCurrentlySelectedCharacteristic => Get("Message.DeleteTheCurrentlySelectedCharacteristic");

        public static string DeleteThisAddressExistingOrders => Get("Message.DeleteThisAddressExistingOrders");

        public static string DeleteWorkStepAreYou => Get("Message.DeleteWorkStepAreYou");

        public static string DeletionNotPossibleSortingResults => Get("Message.DeletionNotPossibleSortingResults");

        public static string DeliveryNoteWasCreated => Get("Message.DeliveryNoteWasCreated");

        public static string DeliveryNotesAreNotDeleted => Get("Message.DeliveryNotesAreNotDeleted");

        /// <summary>
        /// The key is used exactly as written. Renaming the property is harmless, but the key
        /// string must match the resource entry letter for letter, because ResourceManager lookups
        /// are case-sensitive by default.
        /// </summary>
        public static string DieseFunktionErstelltNunEinen => Get("Message.DieseFunktionErstelltNunEinen");

        /// <summary>
        /// As with the entry above, the literal "Message.DieseMailAdresseStehtBereits" is what the
        /// resources must contain, while the property name could change freely.
        /// </summary>
        public static string DieseMailAdresseStehtBereits => Get("Message.DieseMailAdresseStehtBereits");

        public static string DoYouReallyWantTo => Get("Message.DoYouReallyWantTo");

        public static string DoYouWantToClean => Get("Message.DoYouWantToClean");

        public static string DoYouWantToCreate => Get("Message.DoYouWantToCreate");

        public static string DoYouWantToDelete => Get("Message.DoYouWantToDelete");

        public static string DoYouWantToMove => Get("Message.DoYouWantToMove");

        public static string DoYouWantToOverwrite => Get("Message.DoYouWantToOverwrite");

        public static string DoYouWantToRemove => Get("Message.DoYouWantToRemove");

        public static string DuplicateTheSelectedStationAs => Get("Message.DuplicateTheSelectedStationAs");

        /// <summary>
        /// The ErrorCould... entries each hold their own key. Which text appears depends only on
        /// the property the caller reads.
        /// </summary>
        public static string ErrorCouldNotCreateA => Get("Message.ErrorCouldNotCreateA");

        public static string ErrorCouldNotGenerateThe => Get("Message.ErrorCouldNotGenerateThe");

        public static string ErrorCouldNotSaveThe => Get("Message.ErrorCouldNotSaveThe");

        public static string ErrorInTheNiceView => Get("Message.ErrorInTheNiceView");

        public static string ErrorInTheSnapCamTimer => Get("Message.ErrorInTheSnapCamTimer");

        /// <summary>
        /// Each read performs a resource lookup. Code that shows the same text many times can read
        /// it once into a local, as long as the language cannot change in between.
        /// </summary>
        public static string ErrorNoMailCouldBe => Get("Message.ErrorNoMailCouldBe");

        public static string ErrorThePasswordCouldNot => Get("Message.ErrorThePasswordCouldNot");

        public static string ErrorTheRatingCouldNot => Get("Message.ErrorTheRatingCouldNot");

        public static string ErrorWhileAssigningParentsTo => Get("Message.ErrorWhileAssigningParentsTo");

        public static string Exists => Get("Message.Exists");

        /// <summary>
        /// ExternalPartNo also exists as Term.ExternalPartNo under a different key. Either can be
        /// missing on its own, and a missing one shows its own key.
        /// </summary>
        public static string ExternalPartNo => Get("Message.ExternalPartNo");

        public static string FileAlreadyExistsOverwrite => Get("Message.FileAlreadyExistsOverwrite");

        public static string FinishYourChangesBeforeCreating => Get("Message.FinishYourChangesBeforeCreating");

        public static string FolderForImportingItemImages => Get("Message.FolderForImportingItemImages");

        public static string ForwardTheCaseTo => Get("Message.ForwardTheCaseTo");

        public static string HyperlinkAlreadyExistsPleaseChoose => Get("Message.HyperlinkAlreadyExistsPleaseChoose");

        public static string IfThisDisciplineWasRejected => Get("Message.IfThisDisciplineWasRejected");

        public static string IfYouActivateAGroup => Get("Message.IfYouActivateAGroup");

        public static string IfYouDeactivateAGroup => Get("Message.IfYouDeactivateAGroup");

        public static string IfYouLetTheQuantities => Get("Message.IfYouLetTheQuantities");

        public static string ImageCouldNotBeInserted => Get("Message.ImageCouldNotBeInserted");

        public static string InsertTheImage => Get("Message.InsertTheImage");

        /// <summary>
        /// InternalPartNo and ExternalPartNo form a pair only by name; each key is looked up on its
        /// own.
        /// </summary>
        public static string InternalPartNo => Get("Message.InternalPartNo");

        public static string Invalid => Get("Message.Invalid");

        public static string InvalidLengthOfTheName => Get("Message.InvalidLengthOfTheName");

        public static string InvalidValuePleaseEnterA => Get("Message.InvalidValuePleaseEnterA");

        public static string InvoicesAreNotDeletedPlease => Get("Message.InvoicesAreNotDeletedPlease");

        public static string ItemsCannotBeDeletedPlease => Get("Message.ItemsCannotBeDeletedPlease");

        public static string LevelCannotBeChanged => Get("Message.LevelCannotBeChanged");

        public static string Missing => Get("Message.Missing");

        /// <summary>
        /// The key is "Message.N4DDateMissing" as spelled, leading N included, and resource entries
        /// must carry that exact name.
        /// </summary>
        public static string N4DDateMissing => Get("Message.N4DDateMissing");

        /// <summary>
        /// N8DDateMissing resembles Term.N8DMissing by name, yet the two keys differ and are
        /// resolved separately.
        /// </summary>
        public static string N8DDateMissing => Get("Message.N8DDateMissing");

        public static string NoAddressesAreStoredFor => Get("Message.NoAddressesAreStoredFor");

        public static string NoCommitmentCanBeBooked => Get("Message.NoCommitmentCanBeBooked");

        public static string NoNewerVersionIsAvailable => Get("Message.NoNewerVersionIsAvailable");

        public static string NoRecipientFoundTheMail => Get("Message.NoRecipientFoundTheMail");

        public static string NoVideoSourceFoundRecording => Get("Message.NoVideoSourceFoundRecording");

        public static string NotFound => Get("Message.NotFound");

        public static string OnlyActiveRecordsCanBe => Get("Message.OnlyActiveRecordsCanBe");

        public static string OrdersAreNotDeletedPlease => Get("Message.OrdersAreNotDeletedPlease");

        public static string PastingDataAgainDeletesThe => Get("Message.PastingDataAgainDeletesThe");

        public static string PleaseEnterACorrectionValue => Get("Message.PleaseEnterACorrectionValue");

        public static string PleaseEnterAName => Get("Message.PleaseEnterAName");

        public static string PleaseEnterAValueGreater => Get("Message.PleaseEnterAValueGreater");

        /// <summary>
        /// PleaseFinishEditingFirst and FinishYourChangesBeforeCreating are unrelated keys despite
        /// their similar names.
        /// </summary>
        public static string PleaseFinishEditingFirst => Get("Message.PleaseFinishEditingFirst");

        public static string PleaseSaveTheRecordFirst => Get("Message.PleaseSaveTheRecordFirst");

        public static string ReSortAreYouSure => Get("Message.ReSortAreYouSure");

        public static string RecordAlreadyClosedAreYou => Get("Message.RecordAlreadyClosedAreYou");

        public static string ReleasedStationsCanNoLonger => Get("Message.ReleasedStationsCanNoLonger");

        public static string RemoveContactFromThisCompany => Get("Message.RemoveContactFromThisCompany");

        public static string RemoveSupplierFromTheRating => Get("Message.RemoveSupplierFromTheRating");

        public static string RemoveThisLogEntry => Get("Message.RemoveThisLogEntry");

        public static string RemoveUser => Get("Message.RemoveUser");

        public static string ReplacesNo => Get("Message.ReplacesNo");

        public static string Restart => Get("Message.Restart");

        public static string SamplingsAreNotDeletedPlease => Get("Message.SamplingsAreNotDeletedPlease");

        /// <summary>
        /// SaveFailed goes through Get like the rest. Even when no resource file can be found at
        /// all, Find catches MissingManifestResourceException and the caller still gets
        /// "Message.SaveFailed" to display.
        /// </summary>
        public static string SaveFailed => Get("Message.SaveFailed");

        public static string SelectAnAreaAndEnter => Get("Message.SelectAnAreaAndEnter");

        public static string SeriousErrorWhileUpdatingThe => Get("Message.SeriousErrorWhileUpdatingThe");

        /// <summary>
        /// The key keeps the exact spelling "SollDieAktuellGewHlte", and any resource entry has to
        /// match it including case.
        /// </summary>
        public static string SollDieAktuellGewHlte => Get("Message.SollDieAktuellGewHlte");

        public static string StationsCanOnlyBeCreated => Get("Message.StationsCanOnlyBeCreated");

        public static string TheBookingCouldNotBe => Get("Message.TheBookingCouldNotBe");

        public static string TheChangeCouldNotBe => Get("Message.TheChangeCouldNotBe");

        public static string TheCleanupIsDoneThere => Get("Message.TheCleanupIsDoneThere");

        public static string TheContactIsAlreadyAssigned => Get("Message.TheContactIsAlreadyAssigned");

        /// <summary>
        /// TheContactNoLongerBelongs and TheContactIsAlreadyAssigned are separate keys. A culture
        /// without its own entry for either uses the parent culture's text, and failing that the
        /// raw key.
        /// </summary>
        public static string TheContactNoLongerBelongs => Get("Message.TheContactNoLongerBelongs");

        public static string TheCurrentlyConfiguredNetworkPath => Get("Message.TheCurrentlyConfiguredNetworkPath");

        public static string TheDisciplineWillBeSet => Get("Message.TheDisciplineWillBeSet");

        public static string TheEMailCouldNot => Get("Message.TheEMailCouldNot");

        public static string TheEnteredWeightIsNot => Get("Message.TheEnteredWeightIsNot");

        public static string TheEntryCouldNotBe => Get("Message.TheEntryCouldNotBe");

        /// <summary>
        /// TheEntryCouldNotBe and TheEntryCouldNotBe2 are two entries. Code chooses between them by
        /// property, and neither stands in for the other.
        /// </summary>
        public static string TheEntryCouldNotBe2 => Get("Message.TheEntryCouldNotBe2");

        public static string TheExcelReportContainsNo => Get("Message.TheExcelReportContainsNo");

        public static string TheExcelReportCouldNot => Get("Message.TheExcelReportCouldNot");

        public static string TheFolderForAttachmentsDoes => Get("Message.TheFolderForAttachmentsDoes");

        public static string TheImageFileIsMissing => Get("Message.TheImageFileIsMissing");

        public static string TheItemIsAlreadyClosed => Get("Message.TheItemIsAlreadyClosed");

        public static string TheLabelCouldNotBe => Get("Message.TheLabelCouldNotBe");

        public static string TheMediaDialogIsNot => Get("Message.TheMediaDialogIsNot");

        public static string TheNewNumberAlreadyExists => Get("Message.TheNewNumberAlreadyExists");

        public static string TheNumberOfFieldsDoes => Get("Message.TheNumberOfFieldsDoes");

        public static string TheNumbersHaveChangedIn => Get("Message.TheNumbersHaveChangedIn");

        public static string ThePhotoCouldNotBe => Get("Message.ThePhotoCouldNotBe");

        public static string TheProgramAssignmentCouldNot => Get("Message.TheProgramAssignmentCouldNot");

        public static string TheQuantityMustNotBe => Get("Message.TheQuantityMustNotBe");

        /// <summary>
        /// Identifier and key both keep "TheReceiptStatusOfAt" unchanged; Term.ReceiptStatus is a
        /// separate, shorter entry.
        /// </summary>
        public static string TheReceiptStatusOfAt => Get("Message.TheReceiptStatusOfAt");

        public static string TheRecordIsAlreadyClosed => Get("Message.TheRecordIsAlreadyClosed");

        public static string TheRecordIsBlocked => Get("Message.TheRecordIsBlocked");

        public static string TheReleaseCouldNotBe => Get("Message.TheReleaseCouldNotBe");

        public static string TheReportCannotBeSent => Get("Message.TheReportCannotBeSent");

        public static string TheReportCouldNotBe => Get("Message.TheReportCouldNotBe");

        /// <summary>
        /// The report failure texts run from TheReportCouldNotBe to TheReportCouldNotBe4, four
        /// independent keys. The suffix only keeps the names distinct and plays no part in the
        /// lookup.
        /// </summary>
        public static string TheReportCouldNotBe2 => Get("Message.TheReportCouldNotBe2");

        public static string TheReportCouldNotBe3 => Get("Message.TheReportCouldNotBe3");

        public static string TheReportCouldNotBe4 => Get("Message.TheReportCouldNotBe4");

        /// <summary>
        /// The key ends in "FileS" with a capital S exactly as written. Lookups are case-sensitive,
        /// so an entry named "Message.TheSearchFoundFiles" would not match it.
        /// </summary>
        public static string TheSearchFoundFileS => Get("Message.TheSearchFoundFileS");

        public static string TheSelectedStationIsA => Get("Message.TheSelectedStationIsA");

        public static string TheSelectedStationIsNow => Get("Message.TheSelectedStationIsNow");

        public static string TheStockIsNotSufficient => Get("Message.TheStockIsNotSufficient");

        public static string TheTemplateCannotBeRead => Get("Message.TheTemplateCannotBeRead");

        public static string TheTemplateCouldNotBe => Get("Message.TheTemplateCouldNotBe");

        public static string ThereAreStillOpenItems => Get("Message.ThereAreStillOpenItems");

        public static string ThereIsNoRecordOr => Get("Message.ThereIsNoRecordOr");

        public static string ThisActionDeletesRecordsAssigned => Get("Message.ThisActionDeletesRecordsAssigned");

        public static string ThisBlocksTheRatingSo => Get("Message.ThisBlocksTheRatingSo");

        /// <summary>
        /// ThisDeletesTheEntire4D and ThisResetsThe4DAnd use separate keys even though both names
        /// contain "4D".
        /// </summary>
        public static string ThisDeletesTheEntire4D => Get("Message.ThisDeletesTheEntire4D");

        public static string ThisDeletesTheInspectionOrder => Get("Message.ThisDeletesTheInspectionOrder");

        public static string ThisDeletesTheSelectedReference => Get("Message.ThisDeletesTheSelectedReference");

        public static string ThisEndsTheInspectionAre => Get("Message.ThisEndsTheInspectionAre");

        public static string ThisFolderIsEmptyAnd => Get("Message.ThisFolderIsEmptyAnd");

        public static string ThisFolderIsNotEmpty => Get("Message.ThisFolderIsNotEmpty");

        public static string ThisIsNotAValid => Get("Message.ThisIsNotAValid");

        public static string ThisItemHasAlreadyBeen => Get("Message.ThisItemHasAlreadyBeen");

        /// <summary>
        /// ThisItemHasAlreadyBeen2 is looked up by its own key, separate from the entry without a
        /// suffix above it.
        /// </summary>
        public static string ThisItemHasAlreadyBeen2 => Get("Message.ThisItemHasAlreadyBeen2");

        public static string ThisItemPartTargetDate => Get("Message.ThisItemPartTargetDate");

        public static string ThisMailAddressIsUnknown => Get("Message.ThisMailAddressIsUnknown");

        public static string ThisOperationMovesTheStation => Get("Message.ThisOperationMovesTheStation");

        public static string ThisOperationMovesTheWhole => Get("Message.ThisOperationMovesTheWhole");

        public static string ThisOrderNumberAlreadyExists => Get("Message.ThisOrderNumberAlreadyExists");

        public static string ThisPermanentlyDeletesTheSelected => Get("Message.ThisPermanentlyDeletesTheSelected");

        public static string ThisRemovesAllItemsFrom => Get("Message.ThisRemovesAllItemsFrom");

        public static string ThisRemovesTheCurrentList => Get("Message.ThisRemovesTheCurrentList");

        public static string ThisRemovesTheSelectedItem => Get("Message.ThisRemovesTheSelectedItem");

        public static string ThisRemovesTheStoredCredentials => Get("Message.ThisRemovesTheStoredCredentials");

        public static string ThisReportCanOnlyBe => Get("Message.ThisReportCanOnlyBe");

        public static string ThisReportMayOnlyBe => Get("Message.ThisReportMayOnlyBe");

        public static string ThisResetsThe4DAnd => Get("Message.ThisResetsThe4DAnd");

        public static string ThisResetsThe8DInformation => Get("Message.ThisResetsThe8DInformation");

        public static string ThisResetsTheBookingAre => Get("Message.ThisResetsTheBookingAre");

        /// <summary>
        /// ThisResetsTheShippingInfo sits beside Term.ShippingInfo and Term.ResetShipping, yet each
        /// reads a different key.
        /// </summary>
        public static string ThisResetsTheShippingInfo => Get("Message.ThisResetsTheShippingInfo");

        public static string ThisStationIsNotReleased => Get("Message.ThisStationIsNotReleased");

        public static string ThisUserNameDoesNot => Get("Message.ThisUserNameDoesNot");

        public static string ThisValueCannotBeBooked => Get("Message.ThisValueCannotBeBooked");

        /// <summary>
        /// Message.User is distinct from Term.User, Term.User2 and Term.User3, so all four are
        /// separate resource entries.
        /// </summary>
        public static string User => Get("Message.User");

        public static string UserNameAndOrPassword => Get("Message.UserNameAndOrPassword");

        /// <summary>
        /// When no resource holds this key, the returned text is the raw key "Message.Warning",
        /// never null or an empty string.
        /// </summary>
        public static string Warning => Get("Message.Warning");

        public static string WarningANewerVersionOf => Get("Message.WarningANewerVersionOf");

        public static string WarningThisComputerIsMost => Get("Message.WarningThisComputerIsMost");

        /// <summary>
        /// Names such as WarningYouRequestedA4D keep digits inside the identifier, and the key
        /// copies them exactly.
        /// </summary>
        public static string WarningYouRequestedA4D => Get("Message.WarningYouRequestedA4D");

        public static string WorkStepCouldNotBe => Get("Message.WorkStepCouldNotBe");

        public static string YouCannotCloseTheRecord => Get("Message.YouCannotCloseTheRecord");

        public static string YouCannotDuplicateAStation => Get("Message.YouCannotDuplicateAStation");

        public static string YouCannotMoveAFolder => Get("Message.YouCannotMoveAFolder");

        public static string YouCannotMoveAParent => Get("Message.YouCannotMoveAParent");

        /// <summary>
        /// YouCannotTakeOutMore and TheStockIsNotSufficient are independent entries, each resolved
        /// at every read in the current UI culture.
        /// </summary>
        public static string YouCannotTakeOutMore => Get("Message.YouCannotTakeOutMore");

        public static string YouEnteredATemporaryPassword => Get("Message.YouEnteredATemporaryPassword");

        public static string YouHaveNotDefinedA => Get("Message.YouHaveNotDefinedA");

        public static string YouHaveNotSubmittedA => Get("Message.YouHaveNotSubmittedA");

        /// <summary>
        /// A new message needs a property here with a "Message."-prefixed key and a matching entry
        /// in the neutral Strings resources. Each culture that should show translated text also
        /// needs its own entry; otherwise Get shows the key.
        /// </summary>
        public static string YouTriedToOpenAn => Get("Message.YouTriedToOpenAn");
    }
}
