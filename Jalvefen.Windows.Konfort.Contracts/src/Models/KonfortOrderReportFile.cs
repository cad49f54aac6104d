/*
 * Holds the values of one service report and converts them to and from text made of "KEY,value"
 * entries separated by semicolons. Deserialize(byte[]) decodes UTF-16 bytes, saves a copy of the
 * raw bytes to disk, and passes the text to Deserialize(string), which sets each property whose
 * key it recognizes. Serialize writes back only the date, time, quantities, vacuum data and
 * refrigerant type. Equals and GetHashCode compare the same fields, so a round trip keeps a report
 * equal as far as those fields go, with Date kept only to the minute.
 */
using System;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts.Models
{
    public class KonfortOrderReportFile : IKonfortReadFile
    {
        #region Public Properties

        /// <summary>
        /// Deserialize fills this from the DATE and TIME entries together, so the seconds stay zero
        /// after parsing.
        /// </summary>
        public DateTime Date { get; set; }
        public string Operator { get; set; }
        public bool AcCheckResult { get; set; }
        /// <summary>
        /// Parsed with the current culture and never written by Serialize.
        /// </summary>
        public float CarTempAfterService { get; set; }
        public float OutsideTempAfterService { get; set; }
        public string RefrigerantType { get; set; }
        public int LoadedRefrigerantQuantity { get; set; }
        public int LoadedOilQuantity { get; set; }
        public int RecoveredRefrigerantQuantity { get; set; }
        public int RecoveredOilQuantity { get; set; }
        public int PressureAfterVacuum { get; set; }
        /// <summary>
        /// Read and written as whole minutes through the R_TE_VU entry.
        /// </summary>
        public TimeSpan VacuumDuration { get; set; }
        public int LoadedUVTrackerQuantity { get; set; }
        public string WorkshopName { get; set; }
        public string WorkshopAddress { get; set; }
        public string WorkshopCity { get; set; }
        public string WorkshoPhone { get; set; }
        public string WorkshopFax { get; set; }

        #endregion

        #region IKonfortReadFile

        /// <summary>
        /// The value is fixed, so every instance reports the same file kind to IKonfortReadFile
        /// callers.
        /// </summary>
        public RAPP_FILE_ID FileId => RAPP_FILE_ID.RAPP_FILE_ASA_REPORT;

        #endregion

        #region Public Methods

        /// <summary>
        /// Mixes the fields that Equals compares, multiplying by 7 before adding each hash, so
        /// reports that are equal get equal hashes. Date contributes only year through minute, as
        /// in Equals. RefrigerantType must be non-null here, unlike the value-type fields. Because
        /// every input is settable, a report stored in a hash-based collection must keep these
        /// fields unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((((((((13 * 7 + Date.Year.GetHashCode()) * 7 +
                Date.Month.GetHashCode()) * 7 +
                Date.Day.GetHashCode()) * 7 +
                Date.Hour.GetHashCode()) * 7 +
                Date.Minute.GetHashCode()) * 7 +
                RefrigerantType.GetHashCode()) * 7 +
                LoadedRefrigerantQuantity.GetHashCode()) * 7 +
                LoadedOilQuantity.GetHashCode()) * 7 +
                RecoveredRefrigerantQuantity.GetHashCode()) * 7 +
                RecoveredOilQuantity.GetHashCode()) * 7 +
                PressureAfterVacuum.GetHashCode()) * 7 +
                VacuumDuration.GetHashCode()) * 7 +
                LoadedUVTrackerQuantity.GetHashCode();
        }

        /// <summary>
        /// Any object that is not a KonfortOrderReportFile becomes null through the 'as' cast and
        /// so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return(this.Equals(obj as KonfortOrderReportFile));
        }

        /// <summary>
        /// Compares Date one component at a time from year to minute, so reports that differ only
        /// in seconds or milliseconds are equal. It then compares the refrigerant type and each
        /// quantity. Operator, temperatures, check result and workshop fields take no part.
        /// </summary>
        public bool Equals(KonfortOrderReportFile other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (Date.Year != other.Date.Year)
            {
                return false;
            }

            if (Date.Month != other.Date.Month)
            {
                return false;
            }

            if (Date.Day != other.Date.Day)
            {
                return false;
            }

            if (Date.Hour != other.Date.Hour)
            {
                return false;
            }

            if (Date.Minute != other.Date.Minute)
            {
                return false;
            }

            // String != compares by value and case-sensitively; two null types count as equal.
            if (RefrigerantType != other.RefrigerantType)
            {
                return false;
            }

            if (LoadedRefrigerantQuantity != other.LoadedRefrigerantQuantity)
            {
                return false;
            }

            if (LoadedOilQuantity != other.LoadedOilQuantity)
            {
                return false;
            }

            if (RecoveredRefrigerantQuantity != other.RecoveredRefrigerantQuantity)
            {
                return false;
            }

            if (RecoveredOilQuantity != other.RecoveredOilQuantity)
            {
                return false;
            }

            if (PressureAfterVacuum != other.PressureAfterVacuum)
            {
                return false;
            }

            if (VacuumDuration != other.VacuumDuration)
            {
                return false;
            }

            if (LoadedUVTrackerQuantity != other.LoadedUVTrackerQuantity)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Deserializzazione file konfort
        /// </summary>
        /// <param name="file">Array di byte del file</param>
        public void Deserialize(byte[] file)
        {
            // Encoding.Unicode reads the bytes as UTF-16 little-endian, the encoding Serialize
            // produces.
            string stringFile = Encoding.Unicode.GetString(file);
            // The Reports folder is relative to the process's current directory and is created the
            // first time it is needed.
            if (!System.IO.Directory.Exists(".\\Reports"))
            {
                System.IO.Directory.CreateDirectory(".\\Reports");
            }

            // Each call overwrites source_report.txt with the bytes as received, before parsing,
            // so the copy exists even when parsing later throws.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(".\\Reports", "source_report.txt"),file);
            Deserialize(stringFile);
        }

        /// <summary>
        /// Deserializzazione file konfort
        /// </summary>
        /// <param name="fileContent">Stringa contenente il file di testo</param>
        public void Deserialize(string fileContent)
        {
            // Empty entries are dropped, so a trailing ';' adds nothing; line breaks stay inside
            // entries until Trim strips them from keys and values.
            string[] sections = fileContent.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var section in sections)
            {
                // The first piece is the key and the last is the value, and any pieces in between
                // are ignored; an entry without a comma gets its key as its value too.
                var kvp = section.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string key = kvp.First().Trim();
                string value = kvp.Last().Trim();

                // Keys match case-sensitively. Unknown keys, including TIME, fall through and are
                // ignored. Properties whose keys are absent keep their previous values, and a
                // repeated key overwrites the earlier one.
                switch (key)
                {
                    case "DATE":
                        {
                            // TIME is read here so that date and time are parsed as one value. The
                            // search runs over untrimmed sections, so the TIME entry must start
                            // its section with no leading whitespace or line break. If no such
                            // entry exists, First throws InvalidOperationException.
                            var timeKvp = sections.First(entry => entry.StartsWith("TIME")).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            string stringTime = timeKvp.Last().Trim();
                            // Joining with a space gives the shape the pattern expects: "dd/MM/yy"
                            // plus "HH:mm" becomes "dd/MM/yy HH:mm".
                            value = value + " " + stringTime; // dd/MM/yy HH:mm
                            DateTime date;
                            // With the invariant culture, '/' and ':' must appear literally
                            // whatever the machine settings are; any other separator, such as a
                            // dot in the time, throws FormatException.
                            if (!DateTime.TryParseExact(value, "dd/MM/yy HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                            {
                                throw new FormatException($"Invalid date format '{value}'!");
                            }
                            Date = date;
                        }
                        break;
                    case "R_PS_RC_PRN":
                        {
                            int quantity;
                            // int.TryParse uses the current culture. A non-numeric value throws
                            // FormatException and stops parsing, but properties set by earlier
                            // entries stay set.
                            if (!int.TryParse(value, out quantity))
                            {
                                throw new FormatException($"Invalid loaded refrigerant quantity value '{value}'!");
                            }
                            LoadedRefrigerantQuantity = quantity;
                        }
                        break;
                    case "R_PS_IO":
                        {
                            int quantity;
                            if (!int.TryParse(value, out quantity))
                            {
                                throw new FormatException($"Invalid loaded oil quantity value '{value}'!");
                            }
                            LoadedOilQuantity = quantity;
                        }
                        break;
                    case "R_PS_RR":
                        {
                            int quantity;
                            if (!int.TryParse(value, out quantity))
                            {
                                throw new FormatException($"Invalid recovered refrigerant quantity value '{value}'!");
                            }
                            RecoveredRefrigerantQuantity = quantity;
                        }
                        break;
                    case "R_PS_DO":
                        {
                            int quantity;
                            if (!int.TryParse(value, out quantity))
                            {
                                throw new FormatException($"Invalid recovered oil quantity value '{value}'!");
                            }
                            RecoveredOilQuantity = quantity;
                        }
                        break;
                    case "R_VA_VU":
                        {
                            int pressure;
                            if (!int.TryParse(value, out pressure))
                            {
                                throw new FormatException($"Invalid pressure after vacuum value '{value}'!");
                            }
                            PressureAfterVacuum = pressure;
                        }
                        break;
                    case "R_TE_VU":
                        {
                            int duration;
                            if (!int.TryParse(value, out duration))
                            {
                                throw new FormatException($"Invalid vacuum duration value '{value}'!");
                            }
                            // The number is taken as whole minutes, so 15 becomes a 15-minute
                            // TimeSpan.
                            VacuumDuration = TimeSpan.FromMinutes(duration);
                        }
                        break;
                    case "R_PS_UV":
                        {
                            int quantity;
                            if (!int.TryParse(value, out quantity))
                            {
                                throw new FormatException($"Invalid lodaded UV tracker quantity value '{value}'!");
                            }
                            LoadedUVTrackerQuantity = quantity;
                        }
                        break;
                    case "R_CHK_TE":
                        {
                            float temperature;
                            // float.TryParse follows the current culture's decimal separator, so
                            // the same text can parse differently on other machines.
                            if (!float.TryParse(value, out temperature))
                            {
                                throw new FormatException($"Invalid outside temperature after service value '{value}'!");
                            }
                            OutsideTempAfterService = temperature;
                        }
                        break;
                    case "R_CHK_TA":
                        {
                            float temperature;
                            if (!float.TryParse(value, out temperature))
                            {
                                throw new FormatException($"Invalid car temperature after service value '{value}'!");
                            }
                            CarTempAfterService = temperature;
                        }
                        break;
                    case "R_CHK_RES":
                        {
                            // True only when the value is exactly "OK", case-sensitive; any other
                            // text, "ok" included, gives false.
                            AcCheckResult = !string.IsNullOrWhiteSpace(value) && value == "OK";
                        }
                        break;
                    case "R_OP_NR":
                        {
                            Operator = value;
                        }
                        break;
                    case "R_REF_T":
                        {
                            RefrigerantType = value;
                        }
                        break;
                    // The five company lines map in order to workshop name, address, city, phone
                    // and fax; none of them is serialized.
                    case "PARMS_map.s.company.s.riga_1":
                        {
                            WorkshopName = value;
                        }
                        break;
                    case "PARMS_map.s.company.s.riga_2":
                        {
                            WorkshopAddress = value;
                        }
                        break;
                    case "PARMS_map.s.company.s.riga_3":
                        {
                            WorkshopCity = value;
                        }
                        break;
                    case "PARMS_map.s.company.s.riga_4":
                        {
                            WorkshoPhone = value;
                        }
                        break;
                    case "PARMS_map.s.company.s.riga_5":
                        {
                            WorkshopFax = value;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Serializzazione file Konfort
        /// </summary>
        /// <returns>Array di byte del file</returns>
        public byte[] Serialize()
        {
            /* DATE,16/02/17;
               TIME,09.13;
               R_PS_RC_PRN,70;
               R_PS_IO,0;
               R_PS_RR,21;
               R_PS_DO,0;
               R_VA_VU,15;
               R_TE_VU,0;
               R_PS_UV,0;
               R_REF_T,R1234YF;
            */

            StringBuilder fileContent = new StringBuilder();
            // 1. Colonna
            // The invariant culture writes the '/' and ':' that Deserialize parses.
            fileContent.Append("DATE," + Date.ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture) + ";");
            // Time uses ':' so the "HH:mm" pattern in Deserialize accepts it; seconds are not
            // written.
            fileContent.Append("TIME," + Date.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) + ";");
            // 2. Colonna
            fileContent.Append($"R_PS_RC_PRN,{LoadedRefrigerantQuantity};");
            fileContent.Append($"R_PS_IO,{LoadedOilQuantity};");
            fileContent.Append($"R_PS_RR,{RecoveredRefrigerantQuantity};");
            fileContent.Append($"R_PS_DO,{RecoveredOilQuantity};");
            fileContent.Append($"R_VA_VU,{PressureAfterVacuum};");
            // The cast drops partial minutes, so 90 seconds is written as 1 and reads back as 60
            // seconds.
            fileContent.Append($"R_TE_VU,{(int)VacuumDuration.TotalMinutes};");
            fileContent.Append($"R_PS_UV,{LoadedUVTrackerQuantity};");
            // Operator, temperatures, check result and workshop lines are not written, so a
            // Serialize then Deserialize round trip loses them.
            fileContent.Append("R_REF_T," + RefrigerantType + ";");
            // UTF-16 little-endian, as Deserialize(byte[]) reads it.
            return Encoding.Unicode.GetBytes(fileContent.ToString());
        }

        #endregion
    }
}
