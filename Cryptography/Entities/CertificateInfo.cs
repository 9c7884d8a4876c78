/*
 * Holds one certificate record: identifier, serial number, validity window, data, state, generated
 * key file path, PFX bytes and key length. It is marked serializable. Setting either validity date
 * recomputes Active against the local clock, so whichever date is set last decides the flag.
 * Active can also be assigned directly afterwards.
 */
using System;
using System.Windows.Forms;

namespace Cryptography.Entities
{
    [Serializable]
    public class CertificateInfo
    {
        int m_ID;
        string m_SerialNumber;
        DateTime m_ValidFrom;
        DateTime m_ValidTo;
        string m_Data;
        bool m_Active;
        int m_State;
        string m_ResultKeyFile;
        byte[] m_PfxFile;

        public CertificateInfo()
        {
            m_ID = 0;
            m_SerialNumber = string.Empty;
            m_Data = string.Empty;
            m_Active = false;
            m_State = 0;
            // Built while m_ID is still 0, so this is always "<StartupPath>\PrivateKey_0.key";
            // setting Id later does not rename it.
            m_ResultKeyFile = String.Format(@"{0}\PrivateKey_{1}.key", Application.StartupPath, m_ID.ToString());
            m_PfxFile = null;
        }

        public int Id
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string SerialNumber
        {
            // Trims on every read; if null was assigned, this read throws NullReferenceException.
            get { return m_SerialNumber.Trim(); }
            set
            {
                m_SerialNumber = value;
            }
        }

        public DateTime ValidFrom
        {
            get { return m_ValidFrom; }
            set
            {
                m_ValidFrom = value;

                // Checks only the start date, so a certificate starting yesterday is Active even
                // if ValidTo already passed.
                if (DateTime.Now >= m_ValidFrom)
                    m_Active = true;
                else
                    m_Active = false;
            }
        }

        public DateTime ValidTo
        {
            get { return m_ValidTo; }
            set
            {
                m_ValidTo = value;

                // Checks only the end date: with ValidFrom tomorrow, then ValidTo next year,
                // Active ends up true.
                if (DateTime.Now <= m_ValidTo)
                    m_Active = true;
                else
                    m_Active = false;
            }
        }

        public string Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        public int State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public string ResultKeyFile
        {
            get { return m_ResultKeyFile; }
            set { m_ResultKeyFile = value; }
        }

        public byte[] PfxFile
        {
            get { return m_PfxFile; }
            set { m_PfxFile = value; }
        }

        public int PrivateKeyLength { get; set; }
    }
}
