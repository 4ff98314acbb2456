/*
 * Stores a user's email and code in an encrypted file under MyDocuments and checks them against an
 * online service. Check loads the file and then validates. Register validates first and writes the
 * file only on success.
 */
using System;
using System.Linq;
using System.IO;

namespace Common.Class
{
    public class Licence : ScriptedClass
    {
        string filename = "User.dat";
        public string UserEmail;
        public string UserCode;

        public bool Check(string productCode)
        {
            if (!read(productCode)) return false;
            return validate(productCode, false);
        }
        public bool Register(string productCode, string email, string code)
        {
            UserEmail = email;
            UserCode = code;
            if (!validate(productCode, true)) return false;
            string l = this.Path(productCode);
            using (StringWriter stringWriter = new StringWriter())
            {
                stringWriter.WriteLine(UserEmail);
                stringWriter.WriteLine(UserCode);

                using (StreamWriter outfile = new StreamWriter(l))
                {
                    outfile.Write(CryptorEngine.Encrypt(stringWriter.ToString(), true));
                    outfile.Close();
                }
            }
            return true;
        }

        private string Path(string productCode)
        {
            // For example, product code ABC gives ABCUser.dat in MyDocuments.
            return System.IO.Path.Combine(Common.Setting.FileLocations.MyDocuments, productCode + filename);
        }

        private bool read(string productCode)
        {
            try
            {
                string p = this.Path(productCode);
                if (File.Exists(p))
                {
                    string fileContent = "";
                    using (StreamReader inFile = new StreamReader(p))
                    {
                        fileContent = inFile.ReadToEnd();
                        inFile.Close();
                    }
                    using (StringReader stringReader = new StringReader(CryptorEngine.Decrypt(fileContent, true)))
                    {
                        // Lines are read in pairs until the end, so if there are extra pairs, the
                        // last pair wins.
                        while (stringReader.Peek() != -1)
                        {
                            UserEmail = stringReader.ReadLine();
                            UserCode =stringReader.ReadLine();
                        }
                    }
                    return true;
                }
            }
            catch { }
            // Reached when the file is missing or any read or decrypt step throws.
            return false;
        }
        private bool validate(string productCode,bool demandRtn)
        {
            // A missing email or code fails before any request is made.
            if (string.IsNullOrEmpty(UserEmail) || string.IsNullOrEmpty(UserCode)) return false;
            string data = Engine.Internet.HTTPFileToString("UTF8", "http://licence.example/CheckCode.aspx?email=" + Uri.EscapeDataString(UserEmail) + "&code=" + Uri.EscapeDataString(UserCode) + "&product=" + productCode, 15000);
            // For Check, an empty reply returns false but keeps the file. For Register, an empty
            // reply falls through, lacks "Valid", and so deletes any stored file and fails.
            if (!demandRtn && data == "") return false;
            // Any reply without the text "Valid" deletes the stored file, so the next Check fails
            // at read.
            if (!data.Contains("Valid"))
            {
                string p = this.Path(productCode);
                if (File.Exists(p))
                    File.Delete(p);
                return false;
            }
            return true;
        }
    }
}
