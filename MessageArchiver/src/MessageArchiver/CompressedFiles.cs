using System;
using System.IO;
using Chilkat;

namespace MessageArchiver
{
    public static class CompressedFiles
    {
        /// <summary>
        /// create a zip file at the string path provided by compressing all of the files and/or directories that are provided in the 
        /// array of strings provided, pLocalFileNames.  if the zip object already exists it will first be deleted and then
        /// a new zip object will be created in it's place. 
        /// </summary>
        /// <param name="pPathToNewZip">the fully qualified path and filename that will be the target for this function</param>
        /// <param name="pPassword">if not null empty, zip with password</param>
        /// <param name="pLocalFileNames">filename,s and/or directories which should be compressed into the zip folder, must be fully qualified</param>
        /// <returns>true for success, false for failure</returns>
        public static bool CompressFilesToZip(string pPathToNewZip, string pPassword, params string[] pLocalFileNames)
        {
            Calranex.Utility.Logger.Log("[debug] Entering compress files to zip - new target=" + pPathToNewZip, true, true, false, true, false, false, false);
            //input validation
            if(String.IsNullOrEmpty(pPathToNewZip))
            {
                Calranex.Utility.Logger.Log("(error) pPathToNewZIP passed into CompressFilesToZIP on CompressedFiles is empty", true, true, false, false, false, false, false);
                return false;
            }
            if(pLocalFileNames == null || pLocalFileNames.Length == 0)
            {
                Calranex.Utility.Logger.Log("(error) pLocalFileNames list passed into CompressFilesToZIP on CompressedFiles is empty", true, true, false, false, false, false, false);
                return false;
            }
            // Every source is checked before anything on disk is touched, so a bad list returns
            // false without deleting an existing zip at the target.
            foreach (string fName in pLocalFileNames)
            {
                if(!File.Exists(fName) && !Directory.Exists(fName))
                {
                    Calranex.Utility.Logger.Log("(error) file name for ZIP inclusion passed into CompressFilesToZIP on CompressedFiles is not found:" + fName, true, true, false, false, false, false, false);
                    return false;
                }
            }

            //create parent directory if it does not exist
            if(!System.IO.Directory.GetParent(pPathToNewZip).Exists)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(System.IO.Directory.GetParent(pPathToNewZip).ToString());
                }
                catch (Exception ex)
                {
                    Calranex.Utility.Logger.Log("(error) could not create folder for new ZIP file target in CompressFilesToZIP on CompressedFiles:" + ex.Message, true, true, false, false, false, false, false);
                    return false;
                }
            }

            //delete zip file if it already exists
            if (File.Exists(pPathToNewZip))
            {
                try
                {
                    File.Delete(pPathToNewZip);
                }
                catch (Exception ex)
                {
                    Calranex.Utility.Logger.Log("(error) the target destination passed into CompressFilesToZIP contains a file that cannot be deleted:" + ex.Message, true, true, false, false, false, false, false);
                    return false;
                }
            }

            using (Chilkat.Zip compressedZipFile = new Chilkat.Zip()) //init a zip object
            {
                //make sure the software component is unlocked
                if (compressedZipFile.UnlockComponent("CHILKAT_ZIP_UNLOCK_CODE") == false)
                {
                    Calranex.Utility.Logger.Log("(error) the ZIP component failed to unlock properly in CompressFilesToZIP on CompressedFiles", true, true, false, false, false, false, false);
                    return false;
                }

                //create password if desired
                if (!String.IsNullOrEmpty(pPassword))
                {
                    //14 January 2015 - password protection option
                    compressedZipFile.Encryption = 4;
                    // A null or empty password skips this block and produces an unencrypted
                    // archive. Otherwise the 256 bit key length goes with the encryption mode set
                    // just above.
                    compressedZipFile.EncryptKeyLength = 256;
                    compressedZipFile.SetPassword(pPassword);
                }

                //maximum for high compression, maximum setting for slow speed
                compressedZipFile.SetCompressionLevel(9);

                // Chilkat's temporary files are written to the target's own folder, so that folder
                // must be writable as well as the final zip path.
                compressedZipFile.TempDir = System.IO.Directory.GetParent(pPathToNewZip).ToString();
                
                //make sure the zip object is new if it has been previously used
                compressedZipFile.NewZip(pPathToNewZip); 
                // Directories are added whole. Entries are appended in the order given in
                // pLocalFileNames.
                foreach(string fName in pLocalFileNames)
                {
                    //can add an entire "file" or directory to the zip obj
                    compressedZipFile.AppendOneFileOrDir(fName); 
                }
                //compress them all
                if (compressedZipFile.WriteZipAndClose() == false) 
                {
                    Calranex.Utility.Logger.Log("(error) ZIP compression failed in CompressFilesToZIP on CompressedFiles:" + compressedZipFile.LastErrorText, true, true, false, false, false, false, false);
                    return false;
                }
                //if we are here then we are all finished and can return true since we didnt return
                //false to this point
                Calranex.Utility.Logger.Log("[degug] Compression operation complete", true, true, false, true, false, false, false);
            }//end of using
            return true;
        }
    }
}
