/*
 * Static dictionary that maps fixed upper-case keys to English labels, column titles, tooltips and
 * button texts for the configuration and torque dialogs. It is read only through GetString, and no
 * code here changes it after it is built.
 */
using System.Collections.Generic;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// The display texts of the robot configuration editor and the DYNAMIXEL torque dialog,
    /// looked up by key. An unknown key is shown as itself.
    /// </summary>
    public static class RobotLanguage
    {
        /// <summary>
        /// The table is built once, when the class is first used, with the default string comparer,
        /// so lookups are ordinal and case-sensitive. Adding a key twice in this initializer makes
        /// Add throw, so every first use of the class would fail with a type initialization error.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "ROBOT_CONFIGURATION", "Robot Configuration" },
            { "SAFETY_ZONE_AND_SINGULARITY_GUARD", "Safety zone and singularity guard" },
            { "SAFETY_Z_MIN_BASE_MM_LABEL", "Safety Z_Min above base (mm):" },
            { "SAFETY_R_MIN_REACH_MM_LABEL", "Safety R_Min reach (mm):" },
            { "SINGULARITY_J5_RADIUS_DEG_LABEL", "J5 singularity band (deg):" },
            { "ROBOT_ARCHITECTURE_LABEL", "Robot architecture:" },
            { "SCARA", "SCARA (4-axis)" },
            { "SIX_AXIS_ROBOT_ARM", "6-axis robot arm" },
            { "LINEAR_AXIS_POSITION_LABEL", "Linear axis position:" },
            { "ALIGNED_FRONT_AXIS_OPTION", "Aligned front axis (J3)" },
            { "STACKED_COLUMN_AXIS_OPTION", "Stacked column axis (J1)" },
            { "ROBOT_MODEL_NAME_LABEL", "Robot model name:" },
            { "SMART_MOTION_PLANNING_LABEL", "Smart motion planning" },
            { "ENABLE_AUTO_SINGULARITY_AVOIDANCE", "Enable automatic singularity avoidance" },
            { "ENABLE_S_CURVE_ACCELERATION", "Enable S-curve acceleration" },
            { "SET_DYNAMIXEL_TORQUE_MOTOR_K", "Set DYNAMIXEL torque / motor Kp Ki Kd" },
            { "COMPACT_MOTOR_CONFIGURATION_LABEL", "Links and motors:" },
            { "LINK_NAME_COLUMN_TITLE", "Link name" },
            { "PART_MODEL_FILE_COLUMN_TITLE", "Part model file" },
            { "MIN_LIMIT_COLUMN_TITLE", "Min limit" },
            { "MAX_LIMIT_COLUMN_TITLE", "Max limit" },
            { "AXIS_TYPE_COLUMN_TITLE", "Axis type" },
            { "COLOR_COLUMN_TITLE", "Color" },
            { "ENCODER_CPR_COLUMN_TITLE", "Encoder CPR" },
            { "GEAR_REDUCTION_COLUMN_TITLE", "Gear reduction" },
            { "DIRECTION_COLUMN_TITLE", "Direction" },
            { "MOTOR_ENCODER_PPR_COLUMN_TOOLTIP", "Motor encoder pulses per revolution" },
            { "MOTOR_TO_JOINT_GEAR_REDUCTION_TOOLTIP", "Gear reduction from motor to joint" },
            { "INVERT_MOTOR_DIRECTION_TOOLTIP", "1 inverts the motor direction" },
            { "IMC3XX2E_HARDWARE_NETCARD_CONFIGURATION_LABEL", "IMC3xx2E hardware / network card:" },
            { "MATRIX_KINEMATICS_PREVIEW_LABEL", "Kinematics preview:" },
            { "KINEMATICS_PREVIEW_UNAVAILABLE", "Kinematics preview unavailable" },
            { "DEFAULT_BASE_LINK_NAME", "Base" },
            { "DEFAULT_J1_NAME", "Joint 1" },
            { "DEFAULT_J2_NAME", "Joint 2" },
            { "DEFAULT_J3_NAME", "Joint 3" },
            { "DEFAULT_J4_NAME", "Joint 4" },
            { "DEFAULT_J5_NAME", "Joint 5" },
            { "DEFAULT_EE_NAME", "End effector" },
            { "CARD_ID_COMPUTED_FROM_LIST_CONTROL5_LABEL", "Card ID is computed from the card list" },
            { "DYNAMIXEL_TORQUE_KP_KI_KD_CONFIGURATION", "DYNAMIXEL Torque / Kp Ki Kd Configuration" },
            { "SET_DYNAMIXEL_TORQUE_LIMIT_KP_KI_KD_FOR_EACH_JOINT_DESCRIPTION", "Set the torque limit and Kp, Ki, Kd for each joint." },
            { "JOINT_COLUMN_TITLE", "Joint" },
            { "HAS_CURRENT_LIMIT_COLUMN_TITLE", "Current limit on" },
            { "GEAR_RATIO_COLUMN_TITLE", "Gear ratio" },
            { "INVERT_DIR_COLUMN_TITLE", "Invert dir" },
            { "HOME_OFFSET_COLUMN_TITLE", "Home offset" },
            { "PWM_LIMIT_COLUMN_TITLE", "PWM limit" },
            { "CURRENT_LIMIT_COLUMN_TITLE", "Current limit" },
            { "ACCELERATION_COLUMN_TITLE", "Acceleration" },
            { "VELOCITY_COLUMN_TITLE", "Velocity" },
            { "DYNAMIXEL_ENCODER_PPR_COLUMN_TOOLTIP", "DYNAMIXEL encoder pulses per revolution (4096)" },
            { "DYNAMIXEL_MOTOR_TO_JOINT_GEAR_REDUCTION_TOOLTIP", "Gear reduction from the servo to the joint" },
            { "DYNAMIXEL_INVERT_MOTOR_DIRECTION_TOOLTIP", "1 inverts the servo direction" },
            { "DYNAMIXEL_HOME_OFFSET_COLUMN_TOOLTIP", "Servo position at joint zero (2048 = centre)" },
            { "ARDUINO_DEFAULTS_BUTTON", "Defaults" },
            { "SAVE_CONFIGURATION_BUTTON", "Save configuration" },
            { "CANCEL_BUTTON", "Cancel" },
        };

        /// <summary>
        /// Callers pass one of the keys above and get the display text back. A null key makes
        /// TryGetValue throw ArgumentNullException rather than fall back.
        /// </summary>
        public static string GetString(string key)
        {
            // For example, "CANCEL_BUTTON" returns "Cancel". "Cancel_Button" misses because case
            // counts, so it comes back unchanged as "Cancel_Button".
            return Texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
