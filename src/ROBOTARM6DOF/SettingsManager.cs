/*
 * Keeps AppSettings as indented JSON in config.json; both load and save report errors in a message
 * box instead of throwing.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public static class SettingsManager
    {
        /// <summary>
        /// Computed once, when the class is first used, inside the executable's folder.
        /// </summary>
        private static readonly string filePath = Path.Combine(Application.StartupPath, "config.json");

        /// <summary>
        /// A missing, blank or unreadable file yields a fresh AppSettings. A file holding only the
        /// JSON literal null deserializes to null, and that null is returned.
        /// </summary>
        public static AppSettings Load()
        {
            try
            {
                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        return JsonSerializer.Deserialize<AppSettings>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("พบข้อผิดพลาดในการโหลดไฟล์ตั้งค่า: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return new AppSettings();
        }

        /// <summary>
        /// Replaces the whole file; since errors are only shown, callers cannot tell that a save
        /// failed.
        /// </summary>
        public static void Save(AppSettings settings)
        {
            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(settings, options);
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ไม่สามารถบันทึกไฟล์ตั้งค่าได้: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
