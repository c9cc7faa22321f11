/*
 * Builds and caches Avalonia ClrPropertyInfo descriptors so compiled XAML bindings can read and
 * write properties on view models, a service and two control types without reflection. Each
 * property has a private static getter that casts the untyped target and returns the value as
 * object. Writable properties also have a setter that casts both the target and the value before
 * assigning. Each property also has a nullable static cache field and a public method that builds
 * the descriptor on its first call and returns the stored one afterward. Properties without a
 * setter pass null in its place, so their descriptors can be read but not written.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Platform;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

internal partial class XamlIlHelpers
{
    // Setter.Value
    private static object Setter_Value_Get(object a) => ((Setter)a).Value;

    /// <summary>
    /// Setter.Value is itself typed object, so the incoming value is stored exactly as given, null
    /// included, with no cast; the setters further down cast b to their property's type first and
    /// throw when it does not match.
    /// </summary>
    private static void Setter_Value_Set(object a, object? b) => ((Setter)a).Value = b;
    /// <summary>
    /// Stays null until Setter_Value is first called; from then on it holds the single descriptor
    /// that every later call returns.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Setter_Value;

    /// <summary>
    /// The ?? returns the stored descriptor when the field is set. Otherwise the parenthesized
    /// assignment builds one, stores it and yields it, so construction happens once. The reported
    /// type is object, matching Setter.Value, so no narrower type is imposed on bound values.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Setter_Value() => _Setter_Value ?? (_Setter_Value =
        new ClrPropertyInfo(
            "Value",
            Setter_Value_Get,
            Setter_Value_Set,
            typeof(object)));

    // ---- namespace Pelritor.App.ViewModels.Pages ----
    // ToolbarPageViewModel.AppearanceBusy
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceBusy;

    /// <summary>
    /// Unboxes b to bool. A null b throws NullReferenceException, because the ! operator only
    /// silences the nullable warning and adds no check. A boxed value of another type, such as the
    /// string "true" or the int 1, throws InvalidCastException.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceBusy = (bool)b!;
    /// <summary>
    /// Cache for the AppearanceBusy descriptor, null until the public accessor below first runs and
    /// non-null for the rest of the process.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy;

    /// <summary>
    /// Passes both the getter and the setter, so this descriptor supports reading and writing. The
    /// typeof(bool) argument must match the unbox in the setter; otherwise a value converted to the
    /// reported type would fail that cast.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy =
        new ClrPropertyInfo(
            "AppearanceBusy",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceBusy_Set,
            typeof(bool)));

    // ToolbarPageViewModel.Experience
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_Experience_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).Experience;
    /// <summary>
    /// Experience has only a getter in this class, so this cache field pairs with a descriptor that
    /// can read the service object but has no way to replace it.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_Experience;

    /// <summary>
    /// The null setter argument makes this descriptor read-only. The reported type is
    /// SettingsExperienceService, the same type whose IsAdvanced descriptor follows, and that
    /// descriptor's accessors cast their target to this service type rather than to the view model.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_Experience() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_Experience ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_Experience =
        new ClrPropertyInfo(
            "Experience",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_Experience_Get,
            null,
            typeof(global::Pelritor.App.Services.SettingsExperienceService)));

    // SettingsExperienceService.IsAdvanced
    private static object Pelritor_App_Services_SettingsExperienceService_IsAdvanced_Get(object a) => ((global::Pelritor.App.Services.SettingsExperienceService)a).IsAdvanced;

    /// <summary>
    /// The write lands on the SettingsExperienceService instance passed as a, not on
    /// ToolbarPageViewModel. Handing this setter the view model itself throws InvalidCastException
    /// at the first cast.
    /// </summary>
    private static void Pelritor_App_Services_SettingsExperienceService_IsAdvanced_Set(object a, object? b) => ((global::Pelritor.App.Services.SettingsExperienceService)a).IsAdvanced = (bool)b!;
    /// <summary>
    /// Cache for the IsAdvanced descriptor; it holds one instance shared by every binding that
    /// resolves this property.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Services_SettingsExperienceService_IsAdvanced;

    /// <summary>
    /// A read-write bool descriptor. Each read through the getter boxes the current bool into a new
    /// object, so two reads of true give equal values but not the same reference.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Services_SettingsExperienceService_IsAdvanced() => _Pelritor_App_Services_SettingsExperienceService_IsAdvanced ?? (_Pelritor_App_Services_SettingsExperienceService_IsAdvanced =
        new ClrPropertyInfo(
            "IsAdvanced",
            Pelritor_App_Services_SettingsExperienceService_IsAdvanced_Get,
            Pelritor_App_Services_SettingsExperienceService_IsAdvanced_Set,
            typeof(bool)));

    // ToolbarPageViewModel.LayeredAppearanceEnabled
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).LayeredAppearanceEnabled;

    /// <summary>
    /// The unbox is strict, as in the other bool setters: a boxed bool works, while null, or a
    /// Nullable&lt;bool&gt; with no value (which boxes to null), throws NullReferenceException.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).LayeredAppearanceEnabled = (bool)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled;

    /// <summary>
    /// Built on first call with both accessors; later calls skip construction and return the cached
    /// instance, so every binding on LayeredAppearanceEnabled shares one descriptor.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled =
        new ClrPropertyInfo(
            "LayeredAppearanceEnabled",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_LayeredAppearanceEnabled_Set,
            typeof(bool)));

    // ToolbarPageViewModel.CustomPaletteColors
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CustomPaletteColors_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).CustomPaletteColors;
    /// <summary>
    /// CustomPaletteColors gets no setter, so bindings can only read the collection reference.
    /// ObservableCollection raises collection-change notifications, so adding or removing palette
    /// entries reaches bound lists without replacing the collection.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CustomPaletteColors;

    /// <summary>
    /// The reported type is the concrete ObservableCollection of PaletteColorEditorViewModel. Item
    /// templates bound to its elements then use the PaletteColorEditorViewModel descriptors for
    /// Brush, Hex and Error below.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CustomPaletteColors() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CustomPaletteColors ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CustomPaletteColors =
        new ClrPropertyInfo(
            "CustomPaletteColors",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CustomPaletteColors_Get,
            null,
            typeof(ObservableCollection<global::Pelritor.App.ViewModels.Pages.PaletteColorEditorViewModel>)));

    // ToolbarPageViewModel.IsCustomPalette
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_IsCustomPalette_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).IsCustomPalette;
    /// <summary>
    /// IsCustomPalette is exposed read-only, so a binding that tries to write it has no setter to
    /// call.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_IsCustomPalette;

    /// <summary>
    /// Read-only bool descriptor; its getter boxes the flag on each read, and the null setter
    /// leaves no write path through this descriptor.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_IsCustomPalette() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_IsCustomPalette ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_IsCustomPalette =
        new ClrPropertyInfo(
            "IsCustomPalette",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_IsCustomPalette_Get,
            null,
            typeof(bool)));

    // PaletteColorEditorViewModel.Brush
    private static object Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Brush_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.PaletteColorEditorViewModel)a).Brush;
    /// <summary>
    /// Cache for the Brush descriptor on PaletteColorEditorViewModel, separate from every
    /// ToolbarPageViewModel cache above.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Brush;

    /// <summary>
    /// Reports IBrush as the property type. Brushes are reference types, so the getter's return as
    /// object is only a reference conversion, with no boxing on read. The descriptor is read-only.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Brush() => _Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Brush ?? (_Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Brush =
        new ClrPropertyInfo(
            "Brush",
            Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Brush_Get,
            null,
            typeof(IBrush)));

    // PaletteColorEditorViewModel.Hex
    private static object Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.PaletteColorEditorViewModel)a).Hex;

    /// <summary>
    /// The string cast accepts null, so a binding that writes null stores null in Hex. Any
    /// non-string value, for example a boxed Color, throws InvalidCastException here.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.PaletteColorEditorViewModel)a).Hex = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex;

    /// <summary>
    /// Read-write string descriptor for Hex. It is the only writable property of
    /// PaletteColorEditorViewModel in this class; Brush and Error are read-only.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex() => _Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex ?? (_Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex =
        new ClrPropertyInfo(
            "Hex",
            Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex_Get,
            Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Hex_Set,
            typeof(string)));

    // PaletteColorEditorViewModel.Error
    private static object Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Error_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.PaletteColorEditorViewModel)a).Error;
    /// <summary>
    /// Cache for the Error descriptor; like the others it is assigned once and then reused.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Error;

    /// <summary>
    /// Read-only string descriptor. The getter's declared return is non-nullable object, yet it
    /// hands back whatever Error holds, so a null message comes through as null.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Error() => _Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Error ?? (_Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Error =
        new ClrPropertyInfo(
            "Error",
            Pelritor_App_ViewModels_Pages_PaletteColorEditorViewModel_Error_Get,
            null,
            typeof(string)));

    // ToolbarPageViewModel.BaseOpacityPercent
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).BaseOpacityPercent;

    /// <summary>
    /// Unboxing to double needs a boxed double exactly. A boxed 50.0 sets BaseOpacityPercent to 50,
    /// but a boxed int 50 throws InvalidCastException, because unboxing never widens numeric types.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).BaseOpacityPercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent;

    /// <summary>
    /// Read-write double descriptor. typeof(double) tells the binding which type to convert to
    /// before calling the setter, so the strict unbox above succeeds.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent =
        new ClrPropertyInfo(
            "BaseOpacityPercent",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BaseOpacityPercent_Set,
            typeof(double)));

    // ToolbarPageViewModel.TextureIntensityPercent
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).TextureIntensityPercent;

    /// <summary>
    /// No range check happens in this setter. Any double, including -10, 250 or NaN, reaches
    /// TextureIntensityPercent unchanged, and any clamping has to happen in that property.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).TextureIntensityPercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent;

    /// <summary>
    /// Descriptor for TextureIntensityPercent, built with both accessors and cached in the field
    /// declared just above.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent =
        new ClrPropertyInfo(
            "TextureIntensityPercent",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureIntensityPercent_Set,
            typeof(double)));

    // ToolbarPageViewModel.MenuTextSize
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).MenuTextSize;

    /// <summary>
    /// The value passes through untouched: a boxed 14.5 sets MenuTextSize to 14.5, and no rounding
    /// happens at this layer.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).MenuTextSize = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize;

    /// <summary>
    /// Read-write double descriptor for MenuTextSize; its reported type must stay double to match
    /// the unbox in its setter.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize =
        new ClrPropertyInfo(
            "MenuTextSize",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_MenuTextSize_Set,
            typeof(double)));

    // ToolbarPageViewModel.DesktopBlurEnabled
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).DesktopBlurEnabled;

    /// <summary>
    /// Same strict bool unbox as the other flags: only a boxed bool is accepted, so a null value or
    /// a boxed string "True" throws.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).DesktopBlurEnabled = (bool)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled;

    /// <summary>
    /// Read-write bool descriptor for DesktopBlurEnabled, built on first use and cached.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled =
        new ClrPropertyInfo(
            "DesktopBlurEnabled",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DesktopBlurEnabled_Set,
            typeof(bool)));

    // ToolbarPageViewModel.NativeBackdropBlurSupported
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).NativeBackdropBlurSupported;

    /// <summary>
    /// Unlike most status-style properties in this class, NativeBackdropBlurSupported has a setter,
    /// so its descriptor below is writable and a binding could change the flag.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).NativeBackdropBlurSupported = (bool)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported;

    /// <summary>
    /// Passes both accessors, which makes NativeBackdropBlurSupported writable through bindings,
    /// while NativeBackdropBlurStatus below is read-only.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported =
        new ClrPropertyInfo(
            "NativeBackdropBlurSupported",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurSupported_Set,
            typeof(bool)));
    /// <summary>
    /// Reads BackdropBlur on a ToolbarPageViewModel target; the double is boxed on each call.
    /// </summary>
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).BackdropBlur;

    /// <summary>
    /// Double unbox with the same rule: a boxed float 4f or a boxed int 4 throws
    /// InvalidCastException, and only a boxed 4.0 is accepted.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).BackdropBlur = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur;

    /// <summary>
    /// Read-write double descriptor for BackdropBlur, created once and then returned from the cache
    /// field.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur =
        new ClrPropertyInfo(
            "BackdropBlur",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_BackdropBlur_Set,
            typeof(double)));
    /// <summary>
    /// Returns the NativeBackdropBlurStatus string as object; strings are references, so the read
    /// involves no boxing.
    /// </summary>
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurStatus_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).NativeBackdropBlurStatus;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurStatus;

    /// <summary>
    /// Read-only string descriptor, so bindings to NativeBackdropBlurStatus can display it but
    /// cannot write it.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurStatus() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurStatus ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurStatus =
        new ClrPropertyInfo(
            "NativeBackdropBlurStatus",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_NativeBackdropBlurStatus_Get,
            null,
            typeof(string)));

    // ToolbarPageViewModel.TextureLayers
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureLayers_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).TextureLayers;
    /// <summary>
    /// Cache for the TextureLayers descriptor; the collection itself is never replaced through this
    /// path.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureLayers;

    /// <summary>
    /// Reports an ObservableCollection of TextureLayerEditorViewModel. The per-layer descriptors
    /// that follow (Enabled, Number, the commands and the percentages) cast their target to that
    /// element type.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureLayers() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureLayers ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureLayers =
        new ClrPropertyInfo(
            "TextureLayers",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_TextureLayers_Get,
            null,
            typeof(ObservableCollection<global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel>)));

    // TextureLayerEditorViewModel.Enabled
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).Enabled;

    /// <summary>
    /// Writes Enabled on one TextureLayerEditorViewModel, so toggling a layer changes that element
    /// only, not the collection or the page view model.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).Enabled = (bool)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled;

    /// <summary>
    /// Read-write bool descriptor for a layer's Enabled flag, shared by every layer row because it
    /// holds accessors, not a target.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled =
        new ClrPropertyInfo(
            "Enabled",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Enabled_Set,
            typeof(bool)));

    // TextureLayerEditorViewModel.Number
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).Number;

    /// <summary>
    /// Unboxes to int. A boxed double 2.0 or a boxed long 2 throws InvalidCastException, so the
    /// value must already be an int when it arrives here.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).Number = (int)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number;

    /// <summary>
    /// Reports typeof(int), the only int-typed descriptor in this class, so the binding converts
    /// toward int before calling the setter.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number =
        new ClrPropertyInfo(
            "Number",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_Number_Set,
            typeof(int)));

    // TextureLayerEditorViewModel.RemoveCommand
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_RemoveCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).RemoveCommand;
    /// <summary>
    /// Cache for the RemoveCommand descriptor; each layer exposes its own command object, and this
    /// one descriptor reads whichever layer it is given.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_RemoveCommand;

    /// <summary>
    /// IRelayCommand extends ICommand, so a bound button can call Execute and CanExecute through
    /// it. The null setter means the command object is only read, never replaced.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_RemoveCommand() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_RemoveCommand ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_RemoveCommand =
        new ClrPropertyInfo(
            "RemoveCommand",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_RemoveCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // TextureLayerEditorViewModel.SourceName
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_SourceName_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).SourceName;
    /// <summary>
    /// Cache for the SourceName descriptor of a texture layer.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_SourceName;

    /// <summary>
    /// Read-only string descriptor; a null SourceName is returned as null despite the non-nullable
    /// object return type of the getter.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_SourceName() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_SourceName ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_SourceName =
        new ClrPropertyInfo(
            "SourceName",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_SourceName_Get,
            null,
            typeof(string)));

    // TextureLayerEditorViewModel.IsExpanded
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).IsExpanded;

    /// <summary>
    /// The bool unbox follows the same rule as Enabled. A null or non-bool value throws before
    /// IsExpanded is touched, so the layer keeps its prior state.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).IsExpanded = (bool)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded;

    /// <summary>
    /// Read-write bool descriptor for IsExpanded; each call after the first returns the same cached
    /// instance.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded =
        new ClrPropertyInfo(
            "IsExpanded",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_IsExpanded_Set,
            typeof(bool)));

    // TextureLayerEditorViewModel.MoveUpCommand
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveUpCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).MoveUpCommand;
    /// <summary>
    /// Cache for the MoveUpCommand descriptor, paired with the MoveDownCommand one that follows.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveUpCommand;

    /// <summary>
    /// Read-only descriptor reporting IRelayCommand; the getter returns the command object of the
    /// layer passed in.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveUpCommand() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveUpCommand ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveUpCommand =
        new ClrPropertyInfo(
            "MoveUpCommand",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveUpCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // TextureLayerEditorViewModel.MoveDownCommand
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveDownCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).MoveDownCommand;
    /// <summary>
    /// Cache for the MoveDownCommand descriptor, separate from the MoveUpCommand cache so each
    /// command gets its own descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveDownCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor; it needs a TextureLayerEditorViewModel target like the
    /// other per-layer accessors.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveDownCommand() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveDownCommand ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveDownCommand =
        new ClrPropertyInfo(
            "MoveDownCommand",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_MoveDownCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // TextureLayerEditorViewModel.OpacityPercent
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).OpacityPercent;

    /// <summary>
    /// Double unbox for a layer's OpacityPercent: a boxed 75.0 stores 75, and a boxed decimal 75m
    /// throws InvalidCastException.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).OpacityPercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent;

    /// <summary>
    /// Read-write double descriptor for OpacityPercent; this layer setting is separate from the
    /// page-wide BaseOpacityPercent above.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent =
        new ClrPropertyInfo(
            "OpacityPercent",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OpacityPercent_Set,
            typeof(double)));

    // TextureLayerEditorViewModel.ScalePercent
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).ScalePercent;

    /// <summary>
    /// ScalePercent takes the raw double. No bounds are applied here, so 0 or a negative scale
    /// reaches the property as given.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).ScalePercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent;

    /// <summary>
    /// Read-write double descriptor for ScalePercent, created once and cached.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent =
        new ClrPropertyInfo(
            "ScalePercent",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_ScalePercent_Set,
            typeof(double)));

    // TextureLayerEditorViewModel.OffsetXPercent
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).OffsetXPercent;

    /// <summary>
    /// Writes OffsetXPercent on the layer given as a; the value must be a boxed double, or the
    /// unbox throws.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).OffsetXPercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent;

    /// <summary>
    /// Read-write double descriptor for OffsetXPercent; it is independent of OffsetYPercent, so
    /// each axis has its own cache field.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent =
        new ClrPropertyInfo(
            "OffsetXPercent",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetXPercent_Set,
            typeof(double)));

    // TextureLayerEditorViewModel.OffsetYPercent
    private static object Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).OffsetYPercent;

    /// <summary>
    /// Same double unbox as OffsetXPercent, applied to the vertical offset of the same layer.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.TextureLayerEditorViewModel)a).OffsetYPercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent;

    /// <summary>
    /// Read-write double descriptor for OffsetYPercent, completing the per-layer position pair.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent() => _Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent ?? (_Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent =
        new ClrPropertyInfo(
            "OffsetYPercent",
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent_Get,
            Pelritor_App_ViewModels_Pages_TextureLayerEditorViewModel_OffsetYPercent_Set,
            typeof(double)));

    // ToolbarPageViewModel.AddTextureLayerCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AddTextureLayerCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AddTextureLayerCommand;
    /// <summary>
    /// Cache for AddTextureLayerCommand, which belongs to the page view model rather than to a
    /// layer.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AddTextureLayerCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor. Its getter casts the target to ToolbarPageViewModel,
    /// unlike the per-layer command descriptors above.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AddTextureLayerCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AddTextureLayerCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AddTextureLayerCommand =
        new ClrPropertyInfo(
            "AddTextureLayerCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AddTextureLayerCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // ToolbarPageViewModel.CanAddTextureLayer
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanAddTextureLayer_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).CanAddTextureLayer;
    /// <summary>
    /// Cache for the CanAddTextureLayer descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanAddTextureLayer;

    /// <summary>
    /// Read-only bool descriptor. Bindings can read CanAddTextureLayer but cannot set it, because
    /// no setter is passed.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanAddTextureLayer() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanAddTextureLayer ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanAddTextureLayer =
        new ClrPropertyInfo(
            "CanAddTextureLayer",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanAddTextureLayer_Get,
            null,
            typeof(bool)));

    // ToolbarPageViewModel.AnimationChoices
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AnimationChoices;

    /// <summary>
    /// The cast is a reference conversion to IReadOnlyList of Choice of QuickMenuMotion. Any object
    /// that implements that interface passes, such as an array or a List of those choices, and null
    /// passes as null.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AnimationChoices = (IReadOnlyList<global::Pelritor.App.ViewModels.Choice<global::Pelritor.Core.Settings.QuickMenuMotion>>)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices;

    /// <summary>
    /// Read-write descriptor; the reported type is the interface rather than a concrete list,
    /// matching the cast in the setter above.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices =
        new ClrPropertyInfo(
            "AnimationChoices",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationChoices_Set,
            typeof(IReadOnlyList<global::Pelritor.App.ViewModels.Choice<global::Pelritor.Core.Settings.QuickMenuMotion>>)));

    // ToolbarPageViewModel.SelectedAnimation
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).SelectedAnimation;

    /// <summary>
    /// The cast requires the exact Choice type closed over QuickMenuMotion. A Choice built over
    /// another type argument, or an item from another list type, fails with InvalidCastException.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).SelectedAnimation = (global::Pelritor.App.ViewModels.Choice<global::Pelritor.Core.Settings.QuickMenuMotion>)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation;

    /// <summary>
    /// Read-write descriptor for SelectedAnimation, whose reported type matches the element type of
    /// AnimationChoices, so a selection taken from that list passes the setter's cast.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation =
        new ClrPropertyInfo(
            "SelectedAnimation",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAnimation_Set,
            typeof(global::Pelritor.App.ViewModels.Choice<global::Pelritor.Core.Settings.QuickMenuMotion>)));

    // ToolbarPageViewModel.AnimationDuration
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AnimationDuration;

    /// <summary>
    /// Double unbox for AnimationDuration; the number is stored as given, with no unit conversion
    /// or bounds applied in this setter.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AnimationDuration = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration;

    /// <summary>
    /// Read-write double descriptor for AnimationDuration, built on first use.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration =
        new ClrPropertyInfo(
            "AnimationDuration",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationDuration_Set,
            typeof(double)));

    // ToolbarPageViewModel.AnimationIntensityPercent
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AnimationIntensityPercent;

    /// <summary>
    /// A boxed 40.0 sets AnimationIntensityPercent to 40; a boxed int 40 throws, as with every
    /// double setter here.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AnimationIntensityPercent = (double)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent;

    /// <summary>
    /// Read-write double descriptor for AnimationIntensityPercent, cached after the first call.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent =
        new ClrPropertyInfo(
            "AnimationIntensityPercent",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AnimationIntensityPercent_Set,
            typeof(double)));

    // ToolbarPageViewModel.AppearanceThemes
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemes_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceThemes;
    /// <summary>
    /// Cache for the AppearanceThemes descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemes;

    /// <summary>
    /// Read-only descriptor reporting an ObservableCollection of SavedMenuThemeChoice. The
    /// collection's own notifications carry additions and removals, since the property itself
    /// cannot be reassigned through bindings.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemes() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemes ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemes =
        new ClrPropertyInfo(
            "AppearanceThemes",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemes_Get,
            null,
            typeof(ObservableCollection<global::Pelritor.App.ViewModels.Pages.SavedMenuThemeChoice>)));

    // ToolbarPageViewModel.SelectedAppearanceTheme
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).SelectedAppearanceTheme;

    /// <summary>
    /// Casts b to SavedMenuThemeChoice, the element type of AppearanceThemes, so an item picked
    /// from that collection passes the cast.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).SelectedAppearanceTheme = (global::Pelritor.App.ViewModels.Pages.SavedMenuThemeChoice)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme;

    /// <summary>
    /// Read-write descriptor for SelectedAppearanceTheme; its reported type must stay the same as
    /// the element type of AppearanceThemes for selections to pass the cast.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme =
        new ClrPropertyInfo(
            "SelectedAppearanceTheme",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SelectedAppearanceTheme_Set,
            typeof(global::Pelritor.App.ViewModels.Pages.SavedMenuThemeChoice)));

    // ToolbarPageViewModel.AppearanceThemeName
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceThemeName;

    /// <summary>
    /// The string cast lets null through, so clearing the bound text can store null in
    /// AppearanceThemeName rather than throwing.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceThemeName = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName;

    /// <summary>
    /// Read-write string descriptor for AppearanceThemeName.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName =
        new ClrPropertyInfo(
            "AppearanceThemeName",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceThemeName_Set,
            typeof(string)));

    // ToolbarPageViewModel.SaveAppearanceThemeCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SaveAppearanceThemeCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).SaveAppearanceThemeCommand;
    /// <summary>
    /// Cache for the SaveAppearanceThemeCommand descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SaveAppearanceThemeCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor; the getter returns the command object held by the page
    /// view model.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SaveAppearanceThemeCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SaveAppearanceThemeCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SaveAppearanceThemeCommand =
        new ClrPropertyInfo(
            "SaveAppearanceThemeCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_SaveAppearanceThemeCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // ToolbarPageViewModel.DuplicateAppearanceThemeCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DuplicateAppearanceThemeCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).DuplicateAppearanceThemeCommand;
    /// <summary>
    /// Cache for the DuplicateAppearanceThemeCommand descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DuplicateAppearanceThemeCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor for the duplicate command.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DuplicateAppearanceThemeCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DuplicateAppearanceThemeCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DuplicateAppearanceThemeCommand =
        new ClrPropertyInfo(
            "DuplicateAppearanceThemeCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DuplicateAppearanceThemeCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // ToolbarPageViewModel.CanManageAppearanceTheme
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanManageAppearanceTheme_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).CanManageAppearanceTheme;
    /// <summary>
    /// Cache for the CanManageAppearanceTheme descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanManageAppearanceTheme;

    /// <summary>
    /// Read-only bool descriptor; its getter boxes the current CanManageAppearanceTheme value on
    /// each read.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanManageAppearanceTheme() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanManageAppearanceTheme ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanManageAppearanceTheme =
        new ClrPropertyInfo(
            "CanManageAppearanceTheme",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_CanManageAppearanceTheme_Get,
            null,
            typeof(bool)));

    // ToolbarPageViewModel.RenameAppearanceThemeCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RenameAppearanceThemeCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).RenameAppearanceThemeCommand;
    /// <summary>
    /// Cache for the RenameAppearanceThemeCommand descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RenameAppearanceThemeCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor for the rename command.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RenameAppearanceThemeCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RenameAppearanceThemeCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RenameAppearanceThemeCommand =
        new ClrPropertyInfo(
            "RenameAppearanceThemeCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RenameAppearanceThemeCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // ToolbarPageViewModel.RestoreAppearanceThemeCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceThemeCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).RestoreAppearanceThemeCommand;
    /// <summary>
    /// Cache for the RestoreAppearanceThemeCommand descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceThemeCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor; RestoreAppearanceDefaultsCommand below is a different
    /// property with its own descriptor.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceThemeCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceThemeCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceThemeCommand =
        new ClrPropertyInfo(
            "RestoreAppearanceThemeCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceThemeCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // ToolbarPageViewModel.DeleteAppearanceThemeCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DeleteAppearanceThemeCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).DeleteAppearanceThemeCommand;
    /// <summary>
    /// Cache for DeleteAppearanceThemeCommand, the one command in this class reported with an async
    /// command type.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DeleteAppearanceThemeCommand;

    /// <summary>
    /// Reports IAsyncRelayCommand, which extends IRelayCommand. Consumers that expect a plain
    /// command still work, while async-aware ones can read its running task state.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DeleteAppearanceThemeCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DeleteAppearanceThemeCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DeleteAppearanceThemeCommand =
        new ClrPropertyInfo(
            "DeleteAppearanceThemeCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_DeleteAppearanceThemeCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)));

    // ToolbarPageViewModel.RestoreAppearanceDefaultsCommand
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceDefaultsCommand_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).RestoreAppearanceDefaultsCommand;
    /// <summary>
    /// Cache for the RestoreAppearanceDefaultsCommand descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceDefaultsCommand;

    /// <summary>
    /// Read-only IRelayCommand descriptor for restoring the appearance defaults.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceDefaultsCommand() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceDefaultsCommand ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceDefaultsCommand =
        new ClrPropertyInfo(
            "RestoreAppearanceDefaultsCommand",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_RestoreAppearanceDefaultsCommand_Get,
            null,
            typeof(CommunityToolkit.Mvvm.Input.IRelayCommand)));

    // ToolbarPageViewModel.AppearanceError
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceError;

    /// <summary>
    /// AppearanceError is writable through bindings; a null value clears it to null, and a
    /// non-string value throws InvalidCastException.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceError = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError;

    /// <summary>
    /// Read-write string descriptor, unlike the read-only Error on PaletteColorEditorViewModel
    /// above.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError =
        new ClrPropertyInfo(
            "AppearanceError",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceError_Set,
            typeof(string)));

    // ToolbarPageViewModel.AppearanceStatus
    private static object Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus_Get(object a) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceStatus;

    /// <summary>
    /// Writes AppearanceStatus with the same string cast; null is accepted and stored.
    /// </summary>
    private static void Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus_Set(object a, object? b) => ((global::Pelritor.App.ViewModels.Pages.ToolbarPageViewModel)a).AppearanceStatus = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus;

    /// <summary>
    /// Read-write string descriptor for AppearanceStatus.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus() => _Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus ?? (_Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus =
        new ClrPropertyInfo(
            "AppearanceStatus",
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus_Get,
            Pelritor_App_ViewModels_Pages_ToolbarPageViewModel_AppearanceStatus_Set,
            typeof(string)));

    // ---- namespace Pelritor.App.Controls ----
    // TagChip.IsWarning
    private static object Pelritor_App_Controls_TagChip_IsWarning_Get(object a) => ((global::Pelritor.App.Controls.TagChip)a).IsWarning;
    /// <summary>
    /// The accessors from here on target controls rather than view models; a binding whose target
    /// is not a TagChip throws InvalidCastException in this getter.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagChip_IsWarning;

    /// <summary>
    /// Read-only bool descriptor for TagChip.IsWarning; its only accessor reads the control's
    /// current flag.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagChip_IsWarning() => _Pelritor_App_Controls_TagChip_IsWarning ?? (_Pelritor_App_Controls_TagChip_IsWarning =
        new ClrPropertyInfo(
            "IsWarning",
            Pelritor_App_Controls_TagChip_IsWarning_Get,
            null,
            typeof(bool)));

    // TagChip.IsMuted
    private static object Pelritor_App_Controls_TagChip_IsMuted_Get(object a) => ((global::Pelritor.App.Controls.TagChip)a).IsMuted;
    /// <summary>
    /// Cache for the TagChip.IsMuted descriptor.
    /// </summary>
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagChip_IsMuted;

    /// <summary>
    /// Read-only bool descriptor, structured like IsWarning.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagChip_IsMuted() => _Pelritor_App_Controls_TagChip_IsMuted ?? (_Pelritor_App_Controls_TagChip_IsMuted =
        new ClrPropertyInfo(
            "IsMuted",
            Pelritor_App_Controls_TagChip_IsMuted_Get,
            null,
            typeof(bool)));

    // TagChip.ToolTip
    private static object Pelritor_App_Controls_TagChip_ToolTip_Get(object a) => ((global::Pelritor.App.Controls.TagChip)a).ToolTip;

    /// <summary>
    /// Writes the ToolTip property of a TagChip as a string. A null value is stored as null, and a
    /// non-string value throws before any assignment.
    /// </summary>
    private static void Pelritor_App_Controls_TagChip_ToolTip_Set(object a, object? b) => ((global::Pelritor.App.Controls.TagChip)a).ToolTip = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagChip_ToolTip;

    /// <summary>
    /// Read-write string descriptor for TagChip.ToolTip.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagChip_ToolTip() => _Pelritor_App_Controls_TagChip_ToolTip ?? (_Pelritor_App_Controls_TagChip_ToolTip =
        new ClrPropertyInfo(
            "ToolTip",
            Pelritor_App_Controls_TagChip_ToolTip_Get,
            Pelritor_App_Controls_TagChip_ToolTip_Set,
            typeof(string)));

    // TagChip.Text
    private static object Pelritor_App_Controls_TagChip_Text_Get(object a) => ((global::Pelritor.App.Controls.TagChip)a).Text;

    /// <summary>
    /// Assigns TagChip.Text. Only the TagChip cast on a ties this to the control type; the value
    /// rule is the usual string cast.
    /// </summary>
    private static void Pelritor_App_Controls_TagChip_Text_Set(object a, object? b) => ((global::Pelritor.App.Controls.TagChip)a).Text = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagChip_Text;

    /// <summary>
    /// Its name is "Text", the same as the TagSuggestion descriptor below. The two stay distinct
    /// because each has its own accessors, casts and cache field.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagChip_Text() => _Pelritor_App_Controls_TagChip_Text ?? (_Pelritor_App_Controls_TagChip_Text =
        new ClrPropertyInfo(
            "Text",
            Pelritor_App_Controls_TagChip_Text_Get,
            Pelritor_App_Controls_TagChip_Text_Set,
            typeof(string)));

    // TagSuggestion.Note
    private static object Pelritor_App_Controls_TagSuggestion_Note_Get(object a) => ((global::Pelritor.App.Controls.TagSuggestion)a).Note;

    /// <summary>
    /// Writes TagSuggestion.Note; a target of any other type, including TagChip, throws
    /// InvalidCastException.
    /// </summary>
    private static void Pelritor_App_Controls_TagSuggestion_Note_Set(object a, object? b) => ((global::Pelritor.App.Controls.TagSuggestion)a).Note = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagSuggestion_Note;

    /// <summary>
    /// Read-write string descriptor for TagSuggestion.Note.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagSuggestion_Note() => _Pelritor_App_Controls_TagSuggestion_Note ?? (_Pelritor_App_Controls_TagSuggestion_Note =
        new ClrPropertyInfo(
            "Note",
            Pelritor_App_Controls_TagSuggestion_Note_Get,
            Pelritor_App_Controls_TagSuggestion_Note_Set,
            typeof(string)));

    // TagSuggestion.Text
    private static object Pelritor_App_Controls_TagSuggestion_Text_Get(object a) => ((global::Pelritor.App.Controls.TagSuggestion)a).Text;

    /// <summary>
    /// Casts the target to TagSuggestion, so passing a TagChip here fails even though both types
    /// have a Text property.
    /// </summary>
    private static void Pelritor_App_Controls_TagSuggestion_Text_Set(object a, object? b) => ((global::Pelritor.App.Controls.TagSuggestion)a).Text = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagSuggestion_Text;

    /// <summary>
    /// Shares the name "Text" with the TagChip descriptor above but is a separate instance, stored
    /// in a separate field, that reads and writes TagSuggestion objects only.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagSuggestion_Text() => _Pelritor_App_Controls_TagSuggestion_Text ?? (_Pelritor_App_Controls_TagSuggestion_Text =
        new ClrPropertyInfo(
            "Text",
            Pelritor_App_Controls_TagSuggestion_Text_Get,
            Pelritor_App_Controls_TagSuggestion_Text_Set,
            typeof(string)));

    // TagSuggestion.Detail
    private static object Pelritor_App_Controls_TagSuggestion_Detail_Get(object a) => ((global::Pelritor.App.Controls.TagSuggestion)a).Detail;

    /// <summary>
    /// Writes TagSuggestion.Detail with the string cast: null is allowed, while another type
    /// throws.
    /// </summary>
    private static void Pelritor_App_Controls_TagSuggestion_Detail_Set(object a, object? b) => ((global::Pelritor.App.Controls.TagSuggestion)a).Detail = (string)b!;
    private static Avalonia.Data.Core.IPropertyInfo? _Pelritor_App_Controls_TagSuggestion_Detail;

    /// <summary>
    /// Read-write string descriptor for TagSuggestion.Detail, the last complete descriptor in this
    /// part of the class.
    /// </summary>
    public static Avalonia.Data.Core.IPropertyInfo? Pelritor_App_Controls_TagSuggestion_Detail() => _Pelritor_App_Controls_TagSuggestion_Detail ?? (_Pelritor_App_Controls_TagSuggestion_Detail =
        new ClrPropertyInfo(
            "Detail",
            Pelritor_App_Controls_TagSuggestion_Detail_Get,
            Pelritor_App_Controls_TagSuggestion_Detail_Set,
            typeof(string)));

    // ---- namespace Pelritor.App.ViewModels ----
    // EngineSetupViewModel.SelectionText
    private static object Pelritor_App_ViewModels_EngineSetupViewModel_SelectionText_Get(object a) => ((global::Pelritor.App.ViewModels.EngineSetupViewModel)a).SelectionText;
}
