namespace common.ServicePort.Messages
{
    public enum eServicePortOperation
    {
        /// <summary>
        /// Unkown is 0, so a default operation is unknown rather than Read.
        /// </summary>
        Unkown, //!< operation unknown
        Read,   //!< read operation (Refresh of PV)
        Write,  //!< write operation (sends setpoint to target)
        Ack,    //!< operation was successful
        Nack,   //!< operation failed
        Publish //!< publish (Write from the target)
    }
}
