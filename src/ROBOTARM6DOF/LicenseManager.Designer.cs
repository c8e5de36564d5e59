using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace ROBOTARM6DOF
{
    public static class LicenseManager
    {
        private const string SECRET_SALT = "YOUR_LICENSE_SALT_HERE";

        // License.dat / license.key ในโฟลเดอร์โปรแกรม
        private static string LicenseKeyPath => System.IO.Path.Combine(Application.StartupPath, "license.key");
        private static string LicenseDatPath => System.IO.Path.Combine(Application.StartupPath, "license.dat");
        private static string LegacyLicenseDatPath => System.IO.Path.Combine(Application.StartupPath, "License.dat");

        public static string GetMachineId()
        {
            string machineInfo = Environment.MachineName;
            try
            {
                // 1. CPU ID
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                {
                    foreach (var item in searcher.Get())
                    {
                        machineInfo += item["ProcessorId"]?.ToString();
                        break;
                    }
                }

                // 2. Motherboard Serial
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                {
                    foreach (var item in searcher.Get())
                    {
                        machineInfo += item["SerialNumber"]?.ToString();
                        break;
                    }
                }
            }
            catch
            {
                // Fallback if WMI fails
                machineInfo += Environment.UserName + "_FALLBACK";
            }

            // Hash SHA256
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(machineInfo));
                string hex = BitConverter.ToString(bytes).Replace("-", "").Substring(0, 8);
                return $"RB6X-{hex.Substring(0, 4)}-{hex.Substring(4, 4)}";
            }
        }

        public static string GenerateLicenseKey(string machineId)
        {
            string normalized = (machineId ?? "").Trim().ToUpperInvariant();
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(SECRET_SALT)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(normalized));
                string hex = BitConverter.ToString(hash).Replace("-", "");
                return $"{hex.Substring(0, 4)}-{hex.Substring(4, 4)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}";
            }
        }

        // ดึงหมายเลขซีเรียลของใดรฟ์ (ตัวอย่าง: "E:" -> "AAAA-BBBB")
        public static string GetDriveSerial(string driveLetter)
        {
            try
            {
                string safeDriveLetter = driveLetter?.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    $"SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = '{safeDriveLetter}'"))
                {
                    foreach (var item in searcher.Get())
                    {
                        if (item["VolumeSerialNumber"] != null)
                        {
                            return item["VolumeSerialNumber"].ToString().Trim();
                        }
                    }
                }
            }
            catch { }
            return "";
        }

        // ตรวจสอบซีเรียลรหัสฮาร์ดล็อค
        public static bool IsDongleInserted(string targetVolumeSerial)
        {
            if (string.IsNullOrEmpty(targetVolumeSerial)) return false;

            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    "SELECT VolumeSerialNumber FROM Win32_LogicalDisk"))
                {
                    foreach (var item in searcher.Get())
                    {
                        if (item["VolumeSerialNumber"] != null)
                        {
                            string volSerial = item["VolumeSerialNumber"].ToString().Trim();
                            if (volSerial.Equals(targetVolumeSerial, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        // เข้ารหัส AES
        public static string EncryptUsbSerial(string plainText)
        {
            try
            {
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    using (var sha256 = System.Security.Cryptography.SHA256.Create())
                    {
                        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(UsbSecretKey));
                    }
                    byte[] iv = new byte[16];
                    Array.Copy(aes.Key, iv, 16);
                    aes.IV = iv;

                    var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (var ms = new System.IO.MemoryStream())
                    {
                        using (var cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            using (var sw = new System.IO.StreamWriter(cs))
                            {
                                sw.Write(plainText);
                            }
                        }
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch { return ""; }
        }

        // ถอดรหัส AES
        public static string DecryptUsbSerial(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return "";

            try
            {
                byte[] fullCipher = Convert.FromBase64String(cipherText);
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    using (var sha256 = System.Security.Cryptography.SHA256.Create())
                    {
                        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(UsbSecretKey));
                    }
                    byte[] iv = new byte[16];
                    Array.Copy(aes.Key, iv, 16);
                    aes.IV = iv;

                    var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (var ms = new System.IO.MemoryStream(fullCipher))
                    {
                        using (var cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            using (var sr = new System.IO.StreamReader(cs))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch { return ""; }
        }

        public static bool IsLicensed()
        {
            try
            {
                string expectedMachineKey = GenerateLicenseKey(GetMachineId());

                // ตรวจสอบไฟล์ License.dat ในเครื่องปัจจุบันก่อน
                string[] paths = {
                    LicenseDatPath, LegacyLicenseDatPath, LicenseKeyPath
                };

                foreach (string path in paths)
                {
                    if (System.IO.File.Exists(path))
                    {
                        string content = System.IO.File.ReadAllText(path, Encoding.UTF8).Trim();
                        if (ValidateLicenseContent(content, expectedMachineKey)) return true;
                    }
                }

                // ตรวจสอบ License.dat จาก USB Dongle ที่เสียบคาเครื่อง
                foreach (var drive in System.IO.DriveInfo.GetDrives())
                {
                    if (drive.IsReady && drive.DriveType == System.IO.DriveType.Removable)
                    {
                        string usbLicensePath = System.IO.Path.Combine(drive.RootDirectory.FullName, "license.dat");
                        string usbLicensePathLegacy = System.IO.Path.Combine(drive.RootDirectory.FullName, "License.dat");

                        string activePath = System.IO.File.Exists(usbLicensePath) ? usbLicensePath : 
                                           (System.IO.File.Exists(usbLicensePathLegacy) ? usbLicensePathLegacy : "");

                        if (!string.IsNullOrEmpty(activePath))
                        {
                            string content = System.IO.File.ReadAllText(activePath, Encoding.UTF8).Trim();
                            if (ValidateLicenseContent(content, expectedMachineKey)) return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        // รหัสลับ สำหรับเข้ารหัส License.dat
        private static readonly string UsbSecretKey = "YOUR_USB_SECRET_KEY_HERE";

        // ฟังก์ชันตรวจสอบความถูกต้องของ License.dat
        // รูปแบบ 1: license.dat เป็น PC License Key แบบ Plain (ตรงกับเครื่องนี้)
        // รูปแบบ 2: license.dat เป็น Encrypted Serial Number ของ USB Dongle
        private static bool ValidateLicenseContent(string content, string expectedMachineKey)
        {
            if (string.IsNullOrWhiteSpace(content)) return false;

            // ตรวจสอบรูปแบบที่ 1: PC Machine Key แบบ Plain
            if (string.Equals(content, expectedMachineKey, StringComparison.OrdinalIgnoreCase)) return true;

            // ตรวจสอบรูปแบบที่ 2: USB Serial Number แบบถอดรหัส AES (ปลอดภัย)
            string decryptedSerial = DecryptUsbSerial(content);
            if (!string.IsNullOrEmpty(decryptedSerial))
            {
                if (IsDongleInserted(decryptedSerial)) return true;
            }

            return false;
        }

        public static bool ActivateLicense(string inputKey)
        {
            string normalized = (inputKey ?? "").Trim();
            string expectedMachineKey = GenerateLicenseKey(GetMachineId());

            // กรณี 1: ลงรหัสผลิตภัณฑ์สำหรับเครื่องนี้โดยตรง
            if (string.Equals(normalized, expectedMachineKey, StringComparison.OrdinalIgnoreCase))
            {
                System.IO.File.WriteAllText(LicenseDatPath, expectedMachineKey, Encoding.UTF8);
                return true;
            }

            // กรณี 2: ลงรหัสใบอนุญาต USB Dongle (Encrypted Serial) ที่เสียบคาเครื่องอยู่
            string decryptedSerial = DecryptUsbSerial(normalized);
            if (!string.IsNullOrEmpty(decryptedSerial))
            {
                if (IsDongleInserted(decryptedSerial))
                {
                    // บันทึกไฟล์ลงใน License.dat เป็นรหัสเข้ารหัส (Encrypted) ที่อ่านโชว์ซีเรียลโดยตรงไม่ได้
                    System.IO.File.WriteAllText(LicenseDatPath, normalized, Encoding.UTF8);
                    return true;
                }
            }

            return false;
        }

        /// ==================== แพ็กเกจฮาร์ดล็อค USB Dongle สำหรับผู้ผลิต ====================

        // หน้าต่างลงทะเบียนไดรฟ์เป็นกุญแจฮาร์ดล็อค (ต้องใช้ Master Password)
        public static bool ShowUsbDongleRegistrationPrompt(IWin32Window owner = null)
        {
            Form prompt = new Form()
            {
                Width = 450,
                Height = 265,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = "Hardware Registration (Admin Only)",
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                BackColor = Color.FromArgb(30, 37, 43),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular)
            };

            Label lblTitle = new Label() 
            { 
                Left = 20, Top = 15, Width = 400, Height = 40, 
                ForeColor = Color.Yellow,
                Text = "ไม่พบ Hardware Lock ที่ลงทะเบียนไว้!\nเลือกระบุไดร์ฟที่ต้องการใช้เป็นกุญแจสำหรับเครื่องนี้:" 
            };

            Label lblDrive = new Label() { Left = 20, Top = 70, Width = 140, Text = "เลือกไดร์ฟ (กุญแจ):" };
            ComboBox cmbDrives = new ComboBox() 
            { 
                Left = 160, Top = 67, Width = 250, 
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan
            };

            // โหลดไดรฟ์ทั้งหมด ยกเว้นไดรฟ์ C
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                if (drive.IsReady && !drive.Name.StartsWith("C", StringComparison.OrdinalIgnoreCase))
                {
                    string driveType = drive.DriveType == System.IO.DriveType.Removable ? "USB Flash Drive" : "SSD / HDD";
                    string displayName = string.IsNullOrEmpty(drive.VolumeLabel) ? "Local Disk" : drive.VolumeLabel;
                    cmbDrives.Items.Add($"{drive.Name.Substring(0, Math.Min(2, drive.Name.Length))} - {displayName} ({driveType})");
                }
            }
            if (cmbDrives.Items.Count > 0) cmbDrives.SelectedIndex = 0;

            Label lblPwd = new Label() { Left = 20, Top = 115, Width = 140, Text = "Master Password:" };
            TextBox txtPwd = new TextBox() 
            { 
                Left = 160, Top = 112, Width = 250, UseSystemPasswordChar = true,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.White
            };

            Button confirmation = new Button() 
            { 
                Text = "REGISTER", Left = 160, Width = 130, Height = 36, Top = 160, 
                BackColor = Color.FromArgb(41, 128, 185), 
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold)
            };

            confirmation.Click += (sender, e) =>
            {
                string pass = (txtPwd.Text ?? "").Trim();
                
                // ใช้ Master Password ในการเข้าถึง Registration
                bool isMasterPwd = (pass == "AAABBBCCCDDDEEEFFF" || pass == "XXXXXYYYYYZZZZZ");
                
                if (isMasterPwd)
                {
                    if (cmbDrives.SelectedItem == null)
                    {
                        MessageBox.Show(prompt, "กรุณาเลือกไดร์ฟที่ต้องการใช้เป็นกุญแจ", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    string selectedItem = cmbDrives.SelectedItem.ToString();
                    string driveLetter = selectedItem.Substring(0, 2); // เช่น "E:"

                    try
                    {
                        // อ่านซีเรียลนัมเบอร์ของไดรฟ์นั้น (เช่น 54CE-BDE0)
                        string driveSerial = GetDriveSerial(driveLetter);
                        if (string.IsNullOrEmpty(driveSerial))
                        {
                            MessageBox.Show(prompt, $"ไม่สามารถอ่านหมายเลขซีเรียลนัมเบอร์ของไดรฟ์ {driveLetter} ได้ กรุณาตรวจสอบสิทธิ์ UAC Admin", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // เข้ารหัสซีเรียลนัมเบอร์ (AES) เพื่อไม่ให้อ่านรหัสไดรฟ์ในใบอนุญาตได้โดยตรง
                        string encryptedLicense = EncryptUsbSerial(driveSerial);

                        // เขียนไฟล์ License.dat นี้ลงบนไดรฟ์นั้น
                        string filePath = System.IO.Path.Combine(driveLetter, "license.dat");
                        System.IO.File.WriteAllText(filePath, encryptedLicense, Encoding.UTF8);

                        MessageBox.Show(prompt, 
                            $"บันทึกสำเร็จ!\nเลือกไดรฟ์: {driveLetter}\nเบอร์เครื่อง: {driveSerial}\n\nอัพเพลิเคชั่นพร้อมทำงานแล้ว!", 
                            "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        prompt.DialogResult = DialogResult.OK;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(prompt, $"ไม่สามารถบันทึกไฟล์ได้: {ex.Message}\nกรุณาตรวจสอบสิทธิ์ UAC Admin หรือเสียบปลั๊กใหม่", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show(prompt, "รหัส Master Password ไม่ถูกต้อง!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            prompt.Controls.Add(lblTitle);
            prompt.Controls.Add(lblDrive);
            prompt.Controls.Add(cmbDrives);
            prompt.Controls.Add(lblPwd);
            prompt.Controls.Add(txtPwd);
            prompt.Controls.Add(confirmation);
            prompt.AcceptButton = confirmation;
            return prompt.ShowDialog(owner) == DialogResult.OK;
        }
    }
}
