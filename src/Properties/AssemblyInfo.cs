using System.Resources;

// The resources in the main assembly are the en-US ones, so the locale list offers en-US.
[assembly: NeutralResourcesLanguage("en-US")]

// No ThemeInfo here: the default styles of ComboSelect, Switch and Switch_Alt in
// Themes/Generic.xaml are merged into App.xaml instead. An assembly attribute of
// PresentationFramework would keep Mono, which has none, from reading this assembly's
// attributes, and with them its string resources, in the tests.
