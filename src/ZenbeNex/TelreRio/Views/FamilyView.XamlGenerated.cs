/*
 * Connects the FamilyView markup to a FamilyViewModel. __InitComponentRuntime loads the markup
 * into the view and then copies named elements into fields. Template loaders build the objects a
 * data template produces. The static accessors are meant to be used in get/set/source groups for
 * the refresh, items, card code and current member paths. Each getter returns a value plus an
 * IsInitialized flag that is false whenever a step on the path is null. Each setter writes only
 * when the whole path exists.
 */
namespace ZenbeNex.TelreRio.Views
{
    using System.Collections.ObjectModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Diagnostics;


    using System;

	using ZenbeNex.TelreRio.Controls;
	using ZenbeNex.TelreRio.ViewModels;

    [XamlFilePathAttribute("Views\\Account\\FamilyView.xaml")]
    public partial class FamilyView : AppContentView
    {
        #pragma warning disable 0169
        /// <summary>
        /// Assigned only by __InitComponentRuntime from the element named familyView, so it stays
        /// null before that method runs.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]private global::ZenbeNex.TelreRio.Controls.AppContentView familyView;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]private global::ZenbeNex.TelreRio.Controls.AppEntryGrid cardCodeEntry;
        /// <summary>
        /// The load has to come before the lookups, because FindByName searches the name scope that
        /// LoadFromXaml fills in from the markup.
        /// </summary>
        private void __InitComponentRuntime() {
            Extensions.LoadFromXaml(this, typeof(global::ZenbeNex.TelreRio.Views.FamilyView));
            familyView = this.FindByName<global::ZenbeNex.TelreRio.Controls.AppContentView>("familyView");
            cardCodeEntry = this.FindByName<global::ZenbeNex.TelreRio.Controls.AppEntryGrid>("cardCodeEntry");
        }
/// <summary>
/// Each LoadDataTemplate call builds a new spacer element and gives it a name scope of its own.
/// Names declared inside one copy therefore cannot clash with the view's names or with those of
/// other copies.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private sealed class UnknownTemplateLoader {
            public UnknownTemplateLoader() {
            }

            internal object[] parentValues;
            internal FamilyView root;
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.StackLayout spacer = null;
                // The assignment inside the argument creates the layout, and RegisterSourceInfo
                // ties it to its line and position in the markup file for visual diagnostics.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(spacer = new global::Xamarin.Forms.StackLayout(), new global::System.Uri("Views\\Account\\FamilyView.xaml" + ";assembly=" + "ZenbeNex.TelreRio", global::System.UriKind.RelativeOrAbsolute), 30, 22);
                var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(spacer, nameScope);
                // Marking the layout headless lets CompressedLayout skip creating a native
                // container for it. The height request is still set to 10.
                spacer.SetValue(global::Xamarin.Forms.CompressedLayout.IsHeadlessProperty, true);
                spacer.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 10D);
                return spacer;
            }
        }
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private sealed partial class OutgoingRequestTemplateLoader {
            public OutgoingRequestTemplateLoader() {
            }

            internal object[] parentValues;
            internal FamilyView root;
            }

        /// <summary>
        /// With a null view model this returns default, which is (null, false), so a caller can
        /// tell "no view model yet" apart from a RefreshCommand that is itself null.
        /// </summary>
        private static (global::Xamarin.Forms.Command command, bool IsInitialized) GetRefreshCommand(FamilyViewModel viewModel)
			{
                 if (viewModel != null)
                 {
                     return (command: viewModel.RefreshCommand, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             /// <summary>
             /// The path has a single step, so the view model is the only object whose changes
             /// matter here.
             /// </summary>
             private static object RefreshCommandSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
             private static (bool isRefreshing, bool IsInitialized) GetIsRefreshing(FamilyViewModel viewModel)
			{
                 if (viewModel != null)
                 {
                     return (isRefreshing: viewModel.IsRefreshing, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             /// <summary>
             /// A null view model turns the write into a silent no-op rather than an exception.
             /// There is no IsInitialized result to report that the write did nothing.
             /// </summary>
             private static void SetIsRefreshing(FamilyViewModel viewModel, bool value)
			{
                 if (viewModel != null)
                 {
                     viewModel.IsRefreshing = value;
                     return;
                 }
            }

             private static object IsRefreshingSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
             /// <summary>
             /// The collection reference itself is handed back, not a copy, so items added to or
             /// removed from it later stay visible to any holder of the reference.
             /// </summary>
             private static (global::System.Collections.ObjectModel.ObservableCollection<object> items, bool IsInitialized) GetItems(FamilyViewModel viewModel)
			{
                 if (viewModel != null)
                 {
                     return (items: viewModel.Items, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             private static object ItemsBindingSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
             private static (string message, bool IsInitialized) GetCardCodeMessage(FamilyViewModel viewModel)
			{
                 object cardCode;
                 // The assignment inside the condition puts the second path step in cardCode. When
                 // either the view model or its CardCode is null, the binding reports
                 // uninitialized rather than throwing.
                 if (null != viewModel && null != (cardCode = viewModel.CardCode))
                 {
                     // CardCode is read as object and cast to ValidatableObject<string>. The null
                     // checks above do not guard the cast, so a value of any other type throws
                     // InvalidCastException here.
                     return (message: ((global::ZenbeNex.TelreRio.Helpers.ValidatableObject<string>) cardCode).Message, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             /// <summary>
             /// Uses the same two-step null check as the getter, so the Message is written only
             /// when both the view model and its CardCode exist.
             /// </summary>
             private static void SetCardCodeMessage(FamilyViewModel viewModel, string value)
			{
                 object cardCode;
                 if (null != viewModel && null != (cardCode = viewModel.CardCode))
                 {
                     ((global::ZenbeNex.TelreRio.Helpers.ValidatableObject<string>) cardCode).Message = value;
                     return;
                 }
            }

             private static object CardCodeMessageSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
             /// <summary>
             /// Unlike the getters, this dereferences viewModel without a null check, so it must only be
             /// called with a non-null view model. It returns the nested object whose property
             /// changes the binding must also observe.
             /// </summary>
             private static object CardCodeMessageOwner(FamilyViewModel viewModel) {
                 return viewModel.CardCode;
            }
             /// <summary>
             /// Example: a view model whose CardCode is null yields (null, false). A CardCode whose
             /// Value is "A1" yields ("A1", true).
             /// </summary>
             private static (string value, bool IsInitialized) GetCardCodeValue(FamilyViewModel viewModel)
			{
                 object cardCode;
                 if (null != viewModel && null != (cardCode = viewModel.CardCode))
                 {
                     return (value: ((global::ZenbeNex.TelreRio.Helpers.ValidatableObject<string>) cardCode).Value, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             /// <summary>
             /// Sets Value on the shared CardCode instance, so any other reader of
             /// viewModel.CardCode sees the new text.
             /// </summary>
             private static void SetCardCodeValue(FamilyViewModel viewModel, string value)
			{
                 object cardCode;
                 if (null != viewModel && null != (cardCode = viewModel.CardCode))
                 {
                     ((global::ZenbeNex.TelreRio.Helpers.ValidatableObject<string>) cardCode).Value = value;
                     return;
                 }
            }

             private static object CardCodeValueSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
             /// <summary>
             /// Returns the same nested CardCode object as CardCodeMessageOwner, this time for the
             /// Value path, and has the same non-null requirement.
             /// </summary>
             private static object CardCodeValueOwner(FamilyViewModel viewModel) {
                 return viewModel.CardCode;
            }
             /// <summary>
             /// A null view model gives (false, false), so false here does not by itself mean the
             /// member is not the main one; callers have to check IsInitialized.
             /// </summary>
             private static (bool currentMemberIsMain, bool IsInitialized) GetCurrentMemberIsMain(FamilyViewModel viewModel)
			{
                 if (viewModel != null)
                 {
                     return (currentMemberIsMain: viewModel.CurrentMemberIsMain, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             private static object CurrentMemberIsMainSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
             /// <summary>
             /// Reads the same CurrentMemberIsMain property and returns exactly what
             /// GetCurrentMemberIsMain returns for any input.
             /// </summary>
             private static (bool currentMemberIsMain, bool IsInitialized) GetCurrentMemberIsMainSecond(FamilyViewModel viewModel)
			{
                 if (viewModel != null)
                 {
                     return (currentMemberIsMain: viewModel.CurrentMemberIsMain, IsInitialized: true);
                 }
                 else 
                     return default;
            }

             /// <summary>
             /// Like the other source helpers, this returns the view model, the single object this
             /// one-step path depends on.
             /// </summary>
             private static object CurrentMemberIsMainSecondSource(FamilyViewModel viewModel) {
                 return viewModel;
            }
    }
}
