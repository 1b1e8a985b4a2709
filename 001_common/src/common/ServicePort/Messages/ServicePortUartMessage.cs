/*
 * Defines UART service-port messages and two UART receive error codes, and checks whether a
 * received message reports either of them.
 */
namespace common.ServicePort.Messages {
    public class ServicePortUartMessage : ServicePortMessage {
        /// <summary>
        /// Each code ORs a low value, 1 or 2, into the SERVICEPORT_INTERFACE_ERR bits for the UART
        /// module.
        /// </summary>
        public static readonly ServicePortErrorCode SERVICEPORT_UART_ERR_RX_OVERFLOW =
            new ServicePortErrorCode(eModuleId.MODULE_ID_SERVICE_UART, (byte)(ServicePortErrorCode.SERVICEPORT_INTERFACE_ERR | 0x1), "UART_ERR_RX_OVERFLOW");
        public static readonly ServicePortErrorCode SERVICEPORT_UART_ERR_RX_ERROR =
            new ServicePortErrorCode(eModuleId.MODULE_ID_SERVICE_UART, (byte)(ServicePortErrorCode.SERVICEPORT_INTERFACE_ERR | 0x2), "UART_ERR_RX_ERROR");

        public ServicePortUartMessage() {
            ObjectId = eModuleId.MODULE_ID_SERVICE_UART;
        }

        /// <summary>
        /// True only for a Nack from the UART object whose first payload byte builds a code equal
        /// to the receive-error or the overflow code. Null, other objects, other operations and
        /// empty payloads give false.
        /// </summary>
        public static bool IsUartRxOverflow(ServicePortMessage msg) {
            if ((msg == null) || (msg.ObjectId != eModuleId.MODULE_ID_SERVICE_UART)) {
                return false;
            }
            if ((msg.Operation != eServicePortOperation.Nack) || (msg.Data.Count < 1)) {
                return false;
            }
            var errorCode = new ServicePortErrorCode(msg.Data[0]);
            return (errorCode == SERVICEPORT_UART_ERR_RX_ERROR) || (errorCode == SERVICEPORT_UART_ERR_RX_OVERFLOW);
        } 
    }
}
