namespace TBS.Win8Metro_ClientGame_XamlTypeInfo
{
    using System;
    using System.Collections.Generic;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Controls.Primitives;
    using Windows.UI.Xaml.Input;
    using Windows.UI.Xaml.Markup;
    using Windows.UI.Xaml.Navigation;
    using Windows.UI.Xaml.Shapes;
    using Windows.UI.Xaml.Documents;
    using TBS;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class XamlTypeInfoProvider {
        
        private Dictionary<string, Windows.UI.Xaml.Markup.IXamlType> _xamlTypes = new Dictionary<string, Windows.UI.Xaml.Markup.IXamlType>();
        
        private Dictionary<string, Windows.UI.Xaml.Markup.IXamlMember> _xamlMembers = new Dictionary<string, Windows.UI.Xaml.Markup.IXamlMember>();
        
        private Dictionary<Type, String> _xamlTypeToStandardName = new Dictionary<Type, String>();
        
        public Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type) {
            String standardName;
            Windows.UI.Xaml.Markup.IXamlType xamlType = null;
            if (_xamlTypeToStandardName.TryGetValue(type, out standardName)) {
                xamlType = GetXamlTypeByName(standardName);
            }
            else {
                xamlType = GetXamlTypeByName(type.FullName);
            }
            return xamlType;
        }
        
        public Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName) {
            if (string.IsNullOrEmpty(typeName)) {
                return null;
            }
            Windows.UI.Xaml.Markup.IXamlType xamlType;
            if (_xamlTypes.TryGetValue(typeName, out xamlType)) {
                return xamlType;
            }
            xamlType = CreateXamlType(typeName);
            if (xamlType != null) {
                _xamlTypes.Add(typeName, xamlType);
            }
            return xamlType;
        }
        
        public Windows.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName) {
            if (string.IsNullOrEmpty(longMemberName)) {
                return null;
            }
            Windows.UI.Xaml.Markup.IXamlMember xamlMember;
            if (_xamlMembers.TryGetValue(longMemberName, out xamlMember)) {
                return xamlMember;
            }
            xamlMember = CreateXamlMember(longMemberName);
            if (xamlMember != null) {
                _xamlMembers.Add(longMemberName, xamlMember);
            }
            return xamlMember;
        }
        
        private void AddToMapOfTypeToStandardName(Type t, String str) {
            if (!_xamlTypeToStandardName.ContainsKey(t)) {
                _xamlTypeToStandardName.Add(t, str);
            }
        }
        
        private object Activate_0_MainPage() {
            return new global::TBS.MainPage();
        }
        
        private object Activate_1_List() {
            return new global::System.Collections.Generic.List<global::Windows.UI.Xaml.Controls.MediaElement>();
        }
        
        private object Activate_2_LayoutAwarePage() {
            return new global::TBS.LayoutAwarePage();
        }
        
        private object Activate_3_Win8SettingsFlyout() {
            return new global::TBS.Win8SettingsFlyout();
        }
        
        private void VectorAdd_1_List(object instance, object item) {
            var collection = ((global::System.Collections.Generic.ICollection<global::Windows.UI.Xaml.Controls.MediaElement>)instance);
            var typedItem = ((global::Windows.UI.Xaml.Controls.MediaElement)item);
            collection.Add(typedItem);
        }
        
        private Windows.UI.Xaml.Markup.IXamlType CreateXamlType(string typeName) {
            XamlUserType userType;
            string fullTypeName = typeName;
            switch (fullTypeName) {
            case ("TBS.MainPage"):
                userType = new XamlUserType(this, typeName, typeof(global::TBS.MainPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.SwapChainBackgroundPanel"));
                userType.Activator = Activate_0_MainPage;
                userType.AddMemberName("TextBox");
                userType.AddMemberName("PauseImage");
                userType.AddMemberName("PauseBackgroundRect");
                userType.AddMemberName("MusicMediaElements");
                AddToMapOfTypeToStandardName(typeof(global::System.Collections.Generic.List<global::Windows.UI.Xaml.Controls.MediaElement>), "System.Collections.Generic.List<Windows.UI.Xaml.Controls.MediaElement>");
                return userType;
            case ("System.Collections.Generic.List<Windows.UI.Xaml.Controls.MediaElement>"):
                userType = new XamlUserType(this, typeName, typeof(global::System.Collections.Generic.List<global::Windows.UI.Xaml.Controls.MediaElement>), GetXamlTypeByName("Object"));
                AddToMapOfTypeToStandardName(typeof(global::System.Collections.Generic.List<global::Windows.UI.Xaml.Controls.MediaElement>), "System.Collections.Generic.List<Windows.UI.Xaml.Controls.MediaElement>");
                userType.Activator = Activate_1_List;
                userType.CollectionAdd = VectorAdd_1_List;
                return userType;
            case ("TBS.LayoutAwarePage"):
                userType = new XamlUserType(this, typeName, typeof(global::TBS.LayoutAwarePage), GetXamlTypeByName("Windows.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_2_LayoutAwarePage;
                return userType;
            case ("TBS.Win8SettingsFlyout"):
                userType = new XamlUserType(this, typeName, typeof(global::TBS.Win8SettingsFlyout), GetXamlTypeByName("TBS.LayoutAwarePage"));
                userType.Activator = Activate_3_Win8SettingsFlyout;
                return userType;
            case ("Windows.UI.Xaml.Controls.SwapChainBackgroundPanel"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.SwapChainBackgroundPanel", typeof(global::Windows.UI.Xaml.Controls.SwapChainBackgroundPanel));
            case ("Windows.UI.Xaml.Controls.Panel"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.Panel", typeof(global::Windows.UI.Xaml.Controls.Panel));
            case ("Windows.UI.Xaml.Controls.TextBox"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.TextBox", typeof(global::Windows.UI.Xaml.Controls.TextBox));
            case ("Windows.UI.Xaml.Controls.Image"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.Image", typeof(global::Windows.UI.Xaml.Controls.Image));
            case ("Windows.UI.Xaml.Shapes.Rectangle"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Shapes.Rectangle", typeof(global::Windows.UI.Xaml.Shapes.Rectangle));
            case ("Object"):
                return new XamlSystemBaseType("Object", typeof(global::System.Object));
            case ("Windows.UI.Xaml.Controls.MediaElement"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.MediaElement", typeof(global::Windows.UI.Xaml.Controls.MediaElement));
            case ("Windows.UI.Xaml.Controls.Page"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.Page", typeof(global::Windows.UI.Xaml.Controls.Page));
            case ("Windows.UI.Xaml.Controls.UserControl"):
                return new XamlSystemBaseType("Windows.UI.Xaml.Controls.UserControl", typeof(global::Windows.UI.Xaml.Controls.UserControl));
            }
            return null;
        }
        
        private object get_0_MainPage_TextBox(object instance) {
            var that = ((global::TBS.MainPage)instance);
            return that.TextBox;
        }
        
        private object get_1_MainPage_PauseImage(object instance) {
            var that = ((global::TBS.MainPage)instance);
            return that.PauseImage;
        }
        
        private object get_2_MainPage_PauseBackgroundRect(object instance) {
            var that = ((global::TBS.MainPage)instance);
            return that.PauseBackgroundRect;
        }
        
        private object get_3_MainPage_MusicMediaElements(object instance) {
            var that = ((global::TBS.MainPage)instance);
            return that.MusicMediaElements;
        }
        
        private Windows.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName) {
            XamlMember xamlMember;
            switch (longMemberName) {
            case ("TBS.MainPage.TextBox"):
                XamlUserType userType0 = ((XamlUserType)GetXamlTypeByName("TBS.MainPage"));
                xamlMember = new XamlMember(this, "TextBox", "Windows.UI.Xaml.Controls.TextBox");
                xamlMember.Getter = get_0_MainPage_TextBox;
                xamlMember.SetIsReadOnly();
                return xamlMember;
            case ("TBS.MainPage.PauseImage"):
                XamlUserType userType1 = ((XamlUserType)GetXamlTypeByName("TBS.MainPage"));
                xamlMember = new XamlMember(this, "PauseImage", "Windows.UI.Xaml.Controls.Image");
                xamlMember.Getter = get_1_MainPage_PauseImage;
                xamlMember.SetIsReadOnly();
                return xamlMember;
            case ("TBS.MainPage.PauseBackgroundRect"):
                XamlUserType userType2 = ((XamlUserType)GetXamlTypeByName("TBS.MainPage"));
                xamlMember = new XamlMember(this, "PauseBackgroundRect", "Windows.UI.Xaml.Shapes.Rectangle");
                xamlMember.Getter = get_2_MainPage_PauseBackgroundRect;
                xamlMember.SetIsReadOnly();
                return xamlMember;
            case ("TBS.MainPage.MusicMediaElements"):
                XamlUserType userType3 = ((XamlUserType)GetXamlTypeByName("TBS.MainPage"));
                xamlMember = new XamlMember(this, "MusicMediaElements", "System.Collections.Generic.List<Windows.UI.Xaml.Controls.MediaElement>");
                xamlMember.Getter = get_3_MainPage_MusicMediaElements;
                xamlMember.SetIsReadOnly();
                return xamlMember;
            }
            return null;
        }
    }
}

namespace TBS
{
    public enum ShaderType
    {
        Ocean2D,
        River
    }
}

namespace TBS.Win8Metro_ClientGame_XamlTypeInfo
{
    internal delegate object Activator();
    internal delegate void AddToCollection(object instance, object item);
    internal delegate void AddToDictionary(object instance, object key, object item);
    internal delegate object Getter(object instance);
    internal delegate void Setter(object instance, object value);
}
