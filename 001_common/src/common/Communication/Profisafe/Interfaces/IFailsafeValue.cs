namespace common.Communication.Profisafe.Interfaces
{
    /// <summary>
    /// Per their docs, UseFv and UseFVi apply while activate_FV is 1 and UsePVi while it is 0;
    /// UseFVo and UsePVo describe the change from 1 to 0.
    /// </summary>
    public interface IFailsafeValue
    {
        void SetFv();

        /// <summary>
        /// activate_FV  is “1”
        /// </summary>
        void UseFv();

        /// <summary>
        /// If activate_FV of latest received control byte is “1” and activate_FV of current received control byte is “0” ,then FV is resumed to the process data.
        /// </summary>
        void UseFVo(); 

        /// <summary>
        /// activate_FV  is “1”
        /// </summary>
        void UseFVi();

        /// <summary>
        ///  activate_FV  is “0”
        /// </summary>
        void UsePVi();

        /// <summary>
        /// If activate_FV of latest received control byte is “1” activate_FV of current received control byte is “0” ,
        /// <para>
        /// then FV is resumed to the process data.
        /// </para>
        /// </summary>
        void UsePVo(); 
          
        void V_activation();
   }

 }
