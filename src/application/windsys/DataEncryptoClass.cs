/*
 * Encrypts a file into a sibling file with an added .enc extension, and decrypts such a file back
 * to the name without it, using AES in CBC mode with PKCS7 padding. The key is derived with PBKDF2
 * from a string held in the application resources and a fresh random salt for each file. The
 * encrypted file stores 16 salt bytes, then the 16-byte IV, then the ciphertext. The public
 * methods check the path, call the private worker and report the outcome through ReturnValues
 * instead of throwing. dataEncrypto can skip its start and end log entries when needWriteLog is
 * false.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace zentaLio.application.windsys {
    /* =========================================
     * 【DataEncryptoClassクラス】
     * 暗号化クラス
     * ========================================= */
    public class DataEncryptoClass {
        // エラーハンドリング用変数
        private const string CLASS_NO = "0";

        // 暗号化方式
        private const int BLOCK_SIZE = 128;
        private const int KEY_SIZE = 256;
        private const int SALT_SIZE = 16;
        private const int PASSWORD_SIZE = 16;
        private const int PBKDF2_ITERATIONS = 1000; // 繰り返し回数

        // 暗号化ファイル拡張子
        private const string ENCRYPTO_EXTENSION = ".enc";

        //------------------------------------------
        // データ暗号化処理
        //
        // 引数:filePath	暗号化するファイルパス
        //	needWriteLog  業務ログ出力要否
        //	
        // 戻り値:ReturnValues
        // 		resultCode		【処理結果】/0:正常 -1:異常
        // 		表示メッセージコード【画面表示メッセージコード】
        // 		logLevel			【ログレベル】/"ERROR","WARN"
        // 		logMessage		【ログメッセージ】 
        // 		cause			【ログ対象となった例外】
        // 		FilePath			【ファイルリスト】
        //------------------------------------------
        public ReturnValues dataEncrypto(string filePath, bool needWriteLog = true) {
            if (needWriteLog) {
                FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            try {
                // 引数チェック
                if (string.IsNullOrEmpty(filePath)) {
                    // 引数がnullの場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:null", CLASS_NO, "001", 71, "dataEncrypto"), null);
                }

                // The length limit is checked on the output name, which is 4 characters longer
                // than the input. If the resource value is not an integer, int.Parse throws, and
                // the catch below turns that into a failure result.
                string outputFilePath = filePath + ENCRYPTO_EXTENSION;
                if (int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength) < outputFilePath.Length) {
                    // ファイル名の文字数が最大文字数を超える場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:overMax", CLASS_NO, "002", 85, "dataEncrypto"), null);
                }

                if (!File.Exists(filePath)) {
                    // ファイルが存在しない場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:notExists", CLASS_NO, "003", 93, "dataEncrypto"), null);
                }

                // The source file is left in place; only the .enc file is created or overwritten.
                executeEncrypto(outputFilePath, filePath);

                // On success the list holds one entry, the path of the encrypted file:
                // C:\work\a.xml gives C:\work\a.xml.enc.
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList() { outputFilePath });

            } catch (Exception ex) {
                // Any exception from the worker, such as an I/O error, is returned with its
                // message and exception object rather than thrown.
                return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, (int)EGOVEXCODES.EXPECTED_EXCEPTION, ReturnValues.LOG_LEVEL_FATAL, ex.Message, ex, null);
            } finally {
                if (needWriteLog) {
                    FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        //------------------------------------------
        // データ復号化処理
        //
        // 引数:filePath 復号化するファイルパス
        // 
        // 戻り値:ReturnValues
        // 		resultCode		【処理結果】/0:正常 -1:異常
        // 		表示メッセージコード【画面表示メッセージコード】
        // 		logLevel			【ログレベル】/"ERROR","WARN"
        // 		logMessage		【ログメッセージ】 
        // 		cause			【ログ対象となった例外】
        // 		FilePath			【ファイルリスト】
        //------------------------------------------
        public ReturnValues dataDecrypto(string filePath) {
            FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try {
                // 引数チェック
                if (string.IsNullOrEmpty(filePath)) {
                    // 引数がnullの場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:null", CLASS_NO, "001", 140, "dataDecrypto"), null);
                }
                if (int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength) < filePath.Length) {
                    // ファイル名の文字数が最大文字数を超える場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:overMax", CLASS_NO, "002", 151, "dataDecrypto"), null);
                }
                if (!File.Exists(filePath)) {
                    // ファイルが存在しない場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:notExists", CLASS_NO, "003", 159, "dataDecrypto"), null);
                }
                // The extension test ignores case, so .ENC also passes.
                if (string.Compare(Path.GetExtension(filePath), ENCRYPTO_EXTENSION, true) != 0) {
                    // 暗号化ファイル（拡張子(.enc)）ではない場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "filePath:notEncryptoFile", CLASS_NO, "004", 167, "dataDecrypto"), null);
                }

                // Only the last extension is dropped: C:\work\a.xml.enc decrypts to C:\work\a.xml,
                // overwriting any file already there.
                string outputFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));

                executeDecrypto(outputFilePath, filePath);

                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);

            } catch (Exception) {
                // Every exception, including a wrong key or damaged padding, is reported with the
                // same decryption failure code; the original exception is not passed back.
                return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty, new FormApplicationException(EGOVEXCODES.FILE_DECRYPTO_FAILED, "fileDecryption:fail", CLASS_NO, "005", 184, "dataDecrypto"), null);
            } finally {
                FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        //------------------------------------------
        // 暗号化処理
        //
        // 引数:filePath 暗号化ファイルパス
        private void executeEncrypto(string outputFilePath, string targetFilePath) {
            // すでにファイルが存在していたら読み取り専用の属性を解除する
            FileInfo fileInfo = new FileInfo(outputFilePath);
            // FileMode.Create on a read-only file would fail, so the read-only bit is cleared
            // first when the target already exists.
            if (fileInfo.Exists && (fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                fileInfo.Attributes &= ~FileAttributes.ReadOnly;
            }

            using (FileStream outputStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write)) {
                using (Aes aes = Aes.Create()) {
                    aes.BlockSize = BLOCK_SIZE;
                    aes.KeySize = KEY_SIZE;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    // パスワードとソルトを生成
                    string changeRandomNum = zentaLio.Properties.zentaLioCommonResources.randomKeyInstance;    //乱数キーを取得
                    // A new salt on every call means the derived key differs between files, so
                    // decryption must read the salt back from the file header.
                    byte[] salt = RandomNumberGenerator.GetBytes(SALT_SIZE);
                    // PBKDF2 with SHA1 and 1000 iterations yields 16 bytes. The same parameters
                    // are repeated in executeDecrypto, and changing either side alone makes
                    // existing files undecryptable.
                    byte[] password = Rfc2898DeriveBytes.Pbkdf2(
                        password: changeRandomNum,
                        salt: salt,
                        iterations: PBKDF2_ITERATIONS,
                        hashAlgorithm: HashAlgorithmName.SHA1,
                        outputLength: PASSWORD_SIZE
                    );

                    // 暗号アルゴリズムのデフォルトのキーサイズを設定
                    aes.Key = password;
                    // The key assigned just above is 16 bytes, so the transform runs with a
                    // 128-bit key rather than the 256 set earlier. GenerateIV then picks a random
                    // 16-byte IV that must be stored with the data.
                    aes.GenerateIV();
                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (CryptoStream cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write)) {
                        //先頭にソルト + IVを書き込む
                        outputStream.Write(salt, 0, SALT_SIZE);
                        // Salt and IV are written straight to outputStream, bypassing
                        // cryptoStream, so they stay unencrypted and occupy the first 32 bytes.
                        // The IV length equals the 128-bit block size, which is why SALT_SIZE also
                        // serves as its count.
                        outputStream.Write(aes.IV, 0, SALT_SIZE);

                        //暗号化対象ファイル
                        using (FileStream targetStream = new FileStream(targetFilePath, FileMode.Open, FileAccess.Read)) {
                            int readCount = 0;
                            // The buffer is the size of the whole source file, so the loop
                            // normally finishes in one pass. An empty file gives a zero-length
                            // buffer and Read returns 0 at once. Disposing cryptoStream still
                            // writes one 16-byte padding block, so the output is 48 bytes.
                            byte[] readBytes = new byte[targetStream.Length];

                            while ((readCount = targetStream.Read(readBytes, 0, readBytes.Length)) > 0) {
                                cryptoStream.Write(readBytes, 0, readCount);
                            }
                        }
                    }
                }
            }
        }

        //------------------------------------------
        // 復号化処理
        //
        // 引数:filePath 復号化ファイルパス
        private void executeDecrypto(string outputFilePath, string targetFilePath) {
            // The output file is created, and truncated if present, before any decryption starts,
            // so a failure leaves a partial or empty file at that path.
            using (FileStream outputStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write)) {
                using (FileStream encryptoTargetFileStream = new FileStream(targetFilePath, FileMode.Open, FileAccess.Read)) {
                    using (Aes aes = Aes.Create()) {
                        aes.BlockSize = BLOCK_SIZE;
                        aes.KeySize = KEY_SIZE;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;

                        // パスワードとソルトを生成
                        byte[] salt = new byte[SALT_SIZE];
                        // These reads must follow the write order of executeEncrypto: the first 16
                        // bytes are the salt and the next 16 are the IV, so the CryptoStream
                        // starts at byte 32.
                        encryptoTargetFileStream.Read(salt, 0, SALT_SIZE);
                        // 先頭に書き込んだ暗号IVを取り出す
                        byte[] iv = new byte[SALT_SIZE];
                        encryptoTargetFileStream.Read(iv, 0, SALT_SIZE);
                        aes.IV = iv;
                        byte[] password = Rfc2898DeriveBytes.Pbkdf2(
                            password: zentaLio.Properties.zentaLioCommonResources.randomKeyInstance,
                            salt: salt,
                            iterations: PBKDF2_ITERATIONS,
                            hashAlgorithm: HashAlgorithmName.SHA1,
                            outputLength: PASSWORD_SIZE
                        );

                        // 暗号アルゴリズムのデフォルトのキーサイズを設定
                        aes.Key = password;
                        ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                        // cryptoStream reads from the current stream position, after the header,
                        // and strips the PKCS7 padding at the end. A wrong key or altered data
                        // usually surfaces here as a CryptographicException.
                        using (CryptoStream cryptoStream = new CryptoStream(encryptoTargetFileStream, decryptor, CryptoStreamMode.Read)) {
                            int readCount = 0;
                            // The buffer is sized to the encrypted file, which is always longer
                            // than the plaintext it yields.
                            byte[] readBytes = new byte[encryptoTargetFileStream.Length];

                            while ((readCount = cryptoStream.Read(readBytes, 0, readBytes.Length)) > 0) {
                                outputStream.Write(readBytes, 0, readCount);
                            }
                        }
                    }
                }
            }

            return;
        }
    }
}
