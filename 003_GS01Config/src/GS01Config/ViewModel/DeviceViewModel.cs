/*
 * Wraps the GS01 device for one COM port, taken from the creator, as a selectable item; any device
 * property change is re-raised as GS01 and CanSetTagName so bindings refresh.
 */
using System;
using common;
using common.Properties;
using common.wpf;

namespace GS01Config.ViewModel
{
    public class DeviceViewModel : ViewModelBase
    {
        private bool _selected;

        public DeviceViewModel([NotNull] IGs01Creator creator, [NotNull] string comPort)
        {
            if (creator == null)
                throw new ArgumentNullException(nameof(creator));
            if (comPort == null)
                throw new ArgumentNullException(nameof(comPort));

            GS01 = creator.GetOrCreate(comPort);
            // The handler ignores which property changed and re-raises both, because bindings
            // reading through GS01 would otherwise keep stale values.
            GS01.PropertyChanged += (sender, args) =>
            {
                RaisePropertyChanged(() => GS01);
                RaisePropertyChanged(() => CanSetTagName);
            };
        }

        public GS01Base GS01 { get; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Returns early so an unchanged value raises no notification.
                if (value.Equals(_selected))
                    return;
                _selected = value;
                RaisePropertyChanged(nameof(Selected));
            }
        }

        public string ComPort => GS01?.ServicePort?.ComPort;

        /// <summary>
        /// A missing GS01, ProvisionInfo or tag string all give false.
        /// </summary>
        public bool CanSetTagName => GS01?.ProvisionInfo?.TagAsString != null;

        public override string ToString()
        {
            return $"ComPort: {ComPort}, Selected:{Selected}, GS01: {GS01}";
        }
    }
}
