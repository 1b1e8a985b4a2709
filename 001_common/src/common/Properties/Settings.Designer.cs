namespace common.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    public sealed class CommonSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static CommonSettings defaultInstance = ((CommonSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new CommonSettings())));
        
        public CommonSettings() {
        }

        
        void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }

        void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        public string GatewayIP(Communication.GSAP.eGsap.eGatewayType gatewayType)
        {
            string ip;
            switch (gatewayType)
            {
                case Communication.GSAP.eGsap.eGatewayType.NIVIS:
                    ip = this.GatewayIpNivis;
                    break;
                case Communication.GSAP.eGsap.eGatewayType.YOKOGAWA:
                    ip = this.GatewayIPYoko;
                    break;
                case Communication.GSAP.eGsap.eGatewayType.HONEYWELL:
                    ip = this.GatewayIPHoneywell;
                    break;
                default:
                    throw new global::System.ArgumentOutOfRangeException("gatewayType", gatewayType, null);
            }
            return Utilities.EnvironmentHelper.IsRunningOnDeveloperMachine ? Utilities.EnvironmentHelper.GetEnvironmentVariable("GATEWAY_IP", ip) : ip;
        }

        public ushort IsaSubnetId(Communication.GSAP.eGsap.eGatewayType gwType)
        {
            if (Utilities.EnvironmentHelper.IsRunningOnDeveloperMachine)
            {
                var setting = Utilities.EnvironmentHelper.GetEnvironmentVariable("GATEWAY_SUBNET_ID", string.Empty);
                if (!string.IsNullOrEmpty(setting))
                    return ushort.Parse(setting);
            }

            switch (gwType)
            {
                case Communication.GSAP.eGsap.eGatewayType.NIVIS:
                    return IsaSubnetIdNivis;
                case Communication.GSAP.eGsap.eGatewayType.YOKOGAWA:
                    return IsaSubnetIdYoko;
                default:
                    throw new global::System.ArgumentOutOfRangeException("gwType", gwType, null);
            }
        }
        
        public static CommonSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM6")]
        public string ServoComPort {
            get {
                return ((string)(this["ServoComPort"]));
            }
            set {
                this["ServoComPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM8")]
        public string GS01ComPort {
            get {
                return ((string)(this["GS01ComPort"]));
            }
            set {
                this["GS01ComPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("172.22.100.42")]
        public string GatewayIpNivis {
            get {
                return ((string)(this["GatewayIpNivis"]));
            }
            set {
                this["GatewayIpNivis"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1897")]
        public ushort IsaSubnetIdNivis {
            get {
                return ((ushort)(this["IsaSubnetIdNivis"]));
            }
            set {
                this["IsaSubnetIdNivis"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8738")]
        public ushort F_AddressNivis {
            get {
                return ((ushort)(this["F_AddressNivis"]));
            }
            set {
                this["F_AddressNivis"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ISA_JOIN_KEY_PLACEHOLDER")]
        public string IsaJoinKey {
            get {
                return ((string)(this["IsaJoinKey"]));
            }
            set {
                this["IsaJoinKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\\\Program Files (x86)\\\\Atmel\\\\Atmel Studio 6.2\\\\atbackend\\\\atprogram.exe")]
        public string AtmelProgramPath {
            get {
                return ((string)(this["AtmelProgramPath"]));
            }
            set {
                this["AtmelProgramPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("jtagice3")]
        public string AtmelInterface {
            get {
                return ((string)(this["AtmelInterface"]));
            }
            set {
                this["AtmelInterface"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("172.22.100.43")]
        public string GatewayIPYoko {
            get {
                return ((string)(this["GatewayIPYoko"]));
            }
            set {
                this["GatewayIPYoko"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104")]
        public ushort IsaSubnetIdYoko {
            get {
                return ((ushort)(this["IsaSubnetIdYoko"]));
            }
            set {
                this["IsaSubnetIdYoko"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public ushort IsaSubnetIdYokoOnController {
            get {
                return ((ushort)(this["IsaSubnetIdYokoOnController"]));
            }
            set {
                this["IsaSubnetIdYokoOnController"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("172.22.100.41")]
        public string GatewayIPHoneywell {
            get {
                return ((string)(this["GatewayIPHoneywell"]));
            }
            set {
                this["GatewayIPHoneywell"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://build.example/")]
        public string BuildServer {
            get {
                return ((string)(this["BuildServer"]));
            }
            set {
                this["BuildServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CheckForRev2xFirmware {
            get {
                return ((bool)(this["CheckForRev2xFirmware"]));
            }
            set {
                this["CheckForRev2xFirmware"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public float ExpectedLelMethane {
            get {
                return ((float)(this["ExpectedLelMethane"]));
            }
            set {
                this["ExpectedLelMethane"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public float ExpectedLelPropane {
            get {
                return ((float)(this["ExpectedLelPropane"]));
            }
            set {
                this["ExpectedLelPropane"] = value;
            }
        }
    }
}
