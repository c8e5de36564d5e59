/*
 * Solves inverse and forward kinematics for two arm types: a six-axis arm whose wrist centre is
 * found by stepping back from the tool point along the target orientation, and a SCARA arm with
 * two planar links, one linear axis and a yaw joint. Each class keeps its own per-axis limits and
 * the last solved joint vector. The single-pose IK overloads pass that stored vector in as the
 * previous pose, and a successful solve writes its result back, so consecutive calls pick the
 * branch and 360-degree turn nearest the prior result. Limits and the seed pose given through
 * SetJointLimits and SetLastJoints shape every later solve. Angles are in degrees, OpenTK Matrix4
 * rotations are built from float radians, and every solver reports failure by returning false.
 */
using System;
using OpenTK;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// KINEMATIKA ROBOT 6DOF + TOOL SHIFT
    /// Menghitung Forward Kinematics (Joint -> Base XYZ & Rotasi A, B, C).
    /// Mengurangi posisi X, Y, Z secara akurat tergantung orientasi Tool (L_Tool).
    /// </summary>
    public class Kinematics6DOF
    {
        // Konstanta Konversi
        private const double RADTODEG = 180.0 / Math.PI;
        private const double DEGTORAD = Math.PI / 180.0;

        // PARAMETER FIZIK ROBOT
        public double D1 { get; set; }
        /// <summary>
        /// Link geometry shared by IK and FK: IK subtracts D1 from the wrist height and A1 from the
        /// horizontal reach, then treats A2 and D4 as the two sides of the law-of-cosines triangle,
        /// and FK adds D1 and A1 back.
        /// </summary>
        public double A1 { get; set; }
        public double A2 { get; set; }
        public double D4 { get; set; }
        /// <summary>
        /// Degrees folded into the elbow angle in IK (J3 = AngleCompensation minus the triangle
        /// angle) and taken back out in FK (rT2 = AngleCompensation - J3), so both directions must
        /// see the same value.
        /// </summary>
        public double AngleCompensation { get; set; }
        /// <summary>
        /// Distance from wrist centre to tool point along the first row of the tool rotation
        /// matrix; IK subtracts this vector and FK adds the same vector back.
        /// </summary>
        public double L_Tool { get; set; }
        /// <summary>
        /// When true and a previous pose exists, J1, J4 and J6 are unwrapped toward that pose and
        /// the wrist solution is scored and damped; when false, principal-range angles are used.
        /// </summary>
        public bool AutoAvoidSingularity { get; set; } = true;
        /// <summary>
        /// Width in degrees of the |J5| band treated as near-singular; 0 turns the band check off
        /// in the regular wrist branch.
        /// </summary>
        public double SingularityJ5Deg { get; set; } = 3.0;
        /// <summary>
        /// Status of the most recent CalculateIK call; both flags are cleared at the start of each
        /// call, even one that fails.
        /// </summary>
        public bool LastIsNearSingularity { get; private set; } = false;
        public bool LastWristLockApplied { get; private set; } = false;

        /// <summary>
        /// Per-axis limits in degrees for indices 0 to 5; an axis whose two bounds are both 0 is
        /// treated as having no explicit limit and falls back to -180..180.
        /// </summary>
        private readonly double[] _minLimits = new double[6];
        private readonly double[] _maxLimits = new double[6];
        /// <summary>
        /// Pose stored by SetLastJoints; the short CalculateIK overload uses it as the previous
        /// pose only after _hasLastJoints is set.
        /// </summary>
        private readonly double[] _lastJoints = new double[6];
        private bool _hasLastJoints = false;

        public Kinematics6DOF()
        {
            this.D1 = 450.0;
            this.A1 = 150.0;
            this.A2 = 570.0;
            this.D4 = 653.06967;
            this.AngleCompensation = 11.482069;
            this.L_Tool = 450.0; // Default panjang ujung alat (dari pergelangan ke TCP)
        }

        public Kinematics6DOF(double d1, double a1, double a2, double d4, double angleComp, double lTool)
        {
            this.D1 = d1;
            this.A1 = a1;
            this.A2 = a2;
            this.D4 = d4;
            this.AngleCompensation = angleComp;
            this.L_Tool = lTool;
        }

        /// <summary>
        /// Replaces all six geometry values at once; limits, singularity settings and the stored
        /// previous pose are left as they are.
        /// </summary>
        public void UpdateParameters(double d1, double a1, double a2, double d4, double angleComp, double lTool)
        {
            this.D1 = d1;
            this.A1 = a1;
            this.A2 = a2;
            this.D4 = d4;
            this.AngleCompensation = angleComp;
            this.L_Tool = lTool;
        }

        /// <summary>
        /// Copies up to six bounds from each array; a null array or missing entry becomes 0, and an
        /// axis left with 0 on both sides reads as unlimited.
        /// </summary>
        public void SetJointLimits(double[] minLimits, double[] maxLimits)
        {
            for (int i = 0; i < 6; i++)
            {
                _minLimits[i] = (minLimits != null && minLimits.Length > i) ? minLimits[i] : 0.0;
                _maxLimits[i] = (maxLimits != null && maxLimits.Length > i) ? maxLimits[i] : 0.0;
            }
        }

        /// <summary>
        /// Negative thresholds are clamped to 0, which switches off the near-singularity band.
        /// </summary>
        public void SetSingularityConfig(bool autoAvoid, double j5ThresholdDeg)
        {
            AutoAvoidSingularity = autoAvoid;
            SingularityJ5Deg = Math.Max(0.0, j5ThresholdDeg);
        }

        /// <summary>
        /// Arrays shorter than six are ignored; NaN or infinite entries are skipped and keep the
        /// stored value, yet the pose is still marked as present.
        /// </summary>
        public void SetLastJoints(double[] joints)
        {
            if (joints == null || joints.Length < 6) return;
            for (int i = 0; i < 6; i++)
            {
                if (!double.IsNaN(joints[i]) && !double.IsInfinity(joints[i])) _lastJoints[i] = joints[i];
            }
            _hasLastJoints = true;
        }

        /// <summary>
        /// Either bound being nonzero counts as an explicit limit, so a range of exactly 0..0 reads
        /// as unset.
        /// </summary>
        private bool HasExplicitLimit(int axisIndex0To5)
        {
            return (_minLimits[axisIndex0To5] != 0.0) || (_maxLimits[axisIndex0To5] != 0.0);
        }

        /// <summary>
        /// Rejects NaN and infinities; without explicit limits the allowed range is -180..180
        /// inclusive, otherwise the stored range inclusive.
        /// </summary>
        private bool IsWithinLimit(int axisIndex0To5, double angle)
        {
            if (double.IsNaN(angle) || double.IsInfinity(angle)) return false;
            if (!HasExplicitLimit(axisIndex0To5))
            {
                return angle >= -180.0 && angle <= 180.0;
            }
            return angle >= _minLimits[axisIndex0To5] && angle <= _maxLimits[axisIndex0To5];
        }

        /// <summary>
        /// Tries the principal value and its copies shifted by -720 to +720 degrees and returns the
        /// in-limit copy closest to prevAngle. Example with limits -360..360: raw 170 and prev -175
        /// give candidates -550, -190, 170, 530, 890; only -190 and 170 fit, and -190 wins at
        /// distance 15. Without explicit limits only 170 fits. If no copy fits, returns false with
        /// bestAngle left at the principal value.
        /// </summary>
        private bool TryUnwrapAngleNearest(double rawAngle, double prevAngle, int axisIndex0To5, out double bestAngle)
        {
            double a0 = NormalizeAngle180(rawAngle);
            bestAngle = a0;
            bool found = false;
            double bestDist = double.MaxValue;
            
            // Multi-turn unwrap support for any joint
            for (int k = -2; k <= 2; k++)
            {
                double candidate = a0 + k * 360.0;
                if (!IsWithinLimit(axisIndex0To5, candidate)) continue;
                
                double dist = Math.Abs(candidate - prevAngle);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestAngle = candidate;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Builds the A, B, C orientation as Rx(A)*Ry(B)*Rz(C) in OpenTK's row-vector order; IK and
        /// FK both take the tool direction from the first row of such a matrix.
        /// </summary>
        private Matrix4 BuildTargetRotationMatrix(double targetA, double targetB, double targetC)
        {
            Matrix4 Rx_alpha = Matrix4.CreateRotationX((float)(targetA * DEGTORAD));
            Matrix4 Ry_theta = Matrix4.CreateRotationY((float)(targetB * DEGTORAD));
            Matrix4 Rz_gamma = Matrix4.CreateRotationZ((float)(targetC * DEGTORAD)); 
            return Rx_alpha * Ry_theta * Rz_gamma;
        }

        /// <summary>
        /// Reads A, B, C back out of a matrix in the same X-Y-Z order: B from asin(-M13) clamped to
        /// -1..1, A from the third column and C from the first row. When cos B is within 0.0001 of
        /// zero, A and C cannot be separated, so A is fixed at 0 and the remaining rotation goes
        /// into C.
        /// </summary>
        private void ExtractEulerABCFromMatrix(Matrix4 mat, out double targetA, out double targetB, out double targetC)
        {
            double sinB = Math.Max(-1.0, Math.Min(1.0, -mat.M13));
            double beta_rad = Math.Asin(sinB);

            double alpha_rad, gamma_rad;
            if (Math.Abs(Math.Cos(beta_rad)) > 0.0001)
            {
                alpha_rad = Math.Atan2(mat.M23, mat.M33);
                gamma_rad = Math.Atan2(mat.M12, mat.M11);
            }
            else
            {
                alpha_rad = 0.0;
                gamma_rad = Math.Atan2(-mat.M21, mat.M22);
            }

            targetA = NormalizeAngle180(alpha_rad * RADTODEG);
            targetB = NormalizeAngle180(beta_rad * RADTODEG);
            targetC = NormalizeAngle180(gamma_rad * RADTODEG);
        }

        /// <summary>
        /// Wraps into (-180, 180]: 180 stays 180 and -180 becomes 180; each loop pass removes one
        /// full turn.
        /// </summary>
        private double NormalizeAngle180(double angle)
        {
            while (angle > 180.0) angle -= 360.0;
            while (angle <= -180.0) angle += 360.0;
            return angle;
        }

        /// <summary>
        /// Convenience overload that seeds continuity with the stored pose, or with no previous
        /// pose before SetLastJoints has run, and stores a successful result. The internal array
        /// itself is passed in, so it is only read during the solve and overwritten afterwards.
        /// </summary>
        public bool CalculateIK(double targetX, double targetY, double targetZ, 
                                double targetA, double targetB, double targetC, out double[] calcAngles)
        {
            double[] prev = _hasLastJoints ? _lastJoints : null;
            return CalculateIK(targetX, targetY, targetZ, targetA, targetB, targetC, prev, out calcAngles, true);
        }

        /// <summary>
        /// Steps run in a fixed order: wrist centre from the tool offset, J1 from the base
        /// direction, J3 and J2 from the arm triangle, then J4..J6 from the rotation left over
        /// after J1..J3, so the wrist stage depends on the arm angles already solved. On an
        /// unreachable target or an exception it returns false and calcAngles is the zero-filled
        /// array created here.
        /// </summary>
        public bool CalculateIK(double targetX, double targetY, double targetZ,
                                double targetA, double targetB, double targetC,
                                double[] prevJoints,
                                out double[] calcAngles,
                                bool updateInternalState = true)
        {
            calcAngles = new double[6];
            LastIsNearSingularity = false;
            LastWristLockApplied = false;
            bool hasPrev = (prevJoints != null && prevJoints.Length >= 6);

            try
            {
                // --- A. HITUNG TOOL SHIFT (REVERSE KINEMATICS VEKTOR) ---
                // Kita hitung dulu arah garis lurus dari TCP ke Pergelangan Tangan 
                // menggunakan matriks rotasi target.
                Matrix4 targetRot = BuildTargetRotationMatrix(targetA, targetB, targetC);
                
                // Titik Pusat Wrist = Titik Pusat TCP - Panjang Tool * Vektor Arah X
                double tool_dx = L_Tool * targetRot.M11; // Sumbu X Offset Tool
                double tool_dy = L_Tool * targetRot.M12; // Sumbu Y Offset Tool
                double tool_dz = L_Tool * targetRot.M13; // Sumbu Z Offset Tool

                // Koreksi Koordinat ke Wrist Center
                double wc_x = targetX - tool_dx;
                double wc_y = targetY - tool_dy;
                double wc_z = targetZ - tool_dz;


                // --- B. HITUNG POSISI INVERSE KINEMATICS (J1-J3) SECARA GEOMETRIS MURNI ---
                // Berdasarkan plot 2D: L6 = Horizontal Reach, V_2d = Vertical Height
                double L6 = Math.Sqrt(wc_x * wc_x + wc_y * wc_y);
                
                // Directly above the base axis the base direction is undefined, so J1 keeps its
                // previous value; without a previous pose the else branch takes atan2 of the tiny
                // offsets.
                double theta1_deg;
                if (L6 < 0.0001 && hasPrev)
                {
                    theta1_deg = prevJoints[0];
                }
                else
                {
                    double baseAngleDeg = Math.Atan2(wc_y, wc_x) * RADTODEG;
                    // With continuity on, J1 is unwrapped toward the previous J1; if no in-limit
                    // turn exists it falls back to the principal angle, which may lie outside the
                    // limit.
                    if (this.AutoAvoidSingularity && hasPrev && TryUnwrapAngleNearest(baseAngleDeg, prevJoints[0], 0, out double best))
                        theta1_deg = best;
                    else
                        theta1_deg = NormalizeAngle180(baseAngleDeg);
                }

                // Reduces the arm to a plane: H_2d is the reach beyond the A1 offset and V_2d the
                // height above D1.
                double H_2d = L6 - A1;
                double V_2d = wc_z - D1;

                // Law of cosines for the triangle of A2, D4 and the shoulder-to-wrist distance;
                // for example, when H_2d² + V_2d² equals A2² + D4² the cosine is 0.
                double cosTheta3 = ((V_2d * V_2d) + (H_2d * H_2d) - (A2 * A2) - (D4 * D4)) / (2.0 * A2 * D4);

                if (Math.Abs(cosTheta3) > 1.0) return false; // Target di luar jangkauan jarak

                // Siku Bawah (Elbow Down)
                double theta3_rad = Math.Atan2(cosTheta3, Math.Sqrt(Math.Max(0.0, 1.0 - (cosTheta3 * cosTheta3))));
                // Atan2(cosTheta3, +sqrt(1 - cos²)) gives the angle in -90..90 degrees whose sine
                // is cosTheta3, and J3 is AngleCompensation minus it; cosTheta3 = 0 gives J3 =
                // AngleCompensation.
                double theta3_deg = NormalizeAngle180(-(theta3_rad * RADTODEG - this.AngleCompensation));
                // Same sine with a negative cosine, the angle in the other half-turn; this
                // alternative is the one used to place J2 below.
                double theta3Alt_rad = Math.Atan2(cosTheta3, -Math.Sqrt(Math.Max(0.0, 1.0 - (cosTheta3 * cosTheta3))));

                // Hitung Joint 2 Elbow Down
                double aX = A2 + (D4 * Math.Sin(theta3Alt_rad));
                // aX and aY place the forearm end in the upper-arm frame for theta3Alt; combining
                // them with (H_2d, V_2d) in bX and bY leaves the upper-arm direction, which is
                // turned into J2 as 90 minus its angle, matching rT3 = 90 - theta2 in CalculateFK.
                double aY = D4 * Math.Cos(theta3Alt_rad);
                double bX = (aY * V_2d) + (aX * H_2d);
                double bY = (aX * V_2d) - (aY * H_2d);
                double theta2_deg = NormalizeAngle180(-(Math.Atan2(bY, bX) * RADTODEG - 90.0));

                // --- C. HITUNG SPHERICAL WRIST (J4-J6) MURNI DARI MATRIKS ROTASI TARGET ---
                // Inverse Kinematics Orientasi:
                //   R_3_6 = R_base_0^-1 * R_target
                //   R3_6  = Rx(J4) * Ry(J5) * Rx(J6)
                Matrix4 basePosMat = Matrix4.CreateRotationZ((float)(theta1_deg * DEGTORAD));
                Matrix4 baseAngMat = Matrix4.CreateRotationY((float)(theta2_deg * DEGTORAD));
                Matrix4 elbowMat = Matrix4.CreateRotationY((float)(theta3_deg * DEGTORAD));

                // Composed in the same factor order as R0_3 in CalculateFK, so IK and FK agree on
                // the arm rotation.
                Matrix4 baseRot_0_3 = elbowMat * baseAngMat * basePosMat;

                // In row-vector form targetRot = R_3_6 * R0_3, so multiplying by the inverse on
                // the right isolates the rotation the wrist must still supply.
                Matrix4 R_3_6 = targetRot * baseRot_0_3.Inverted();

                // Ekstraksi Euler dari R_3_6 untuk mendapatkan J4, J5, J6
                double sinTheta5 = Math.Sqrt((R_3_6.M12 * R_3_6.M12) + (R_3_6.M13 * R_3_6.M13));
                
                double theta4_deg = 0;
                double theta5_deg = 0;
                double theta6_deg = 0;

                // Above 0.0001 the X-Y-X decomposition has two mirror solutions that differ in the
                // sign of J5, with J4 and J6 each shifted by 180 degrees; below it J4 and J6 are
                // coupled and handled in the static-singularity branch.
                if (sinTheta5 > 0.0001)
                {
                    // SOLUSI POSITIF (sinθ5 > 0)
                    double p5 = NormalizeAngle180(Math.Atan2(sinTheta5, R_3_6.M11) * RADTODEG);
                    double p4 = NormalizeAngle180(Math.Atan2(R_3_6.M12, -R_3_6.M13) * RADTODEG);
                    double p6 = NormalizeAngle180(Math.Atan2(R_3_6.M21, R_3_6.M31) * RADTODEG);

                    // SOLUSI NEGATIF (sinθ5 < 0)
                    double n5 = NormalizeAngle180(Math.Atan2(-sinTheta5, R_3_6.M11) * RADTODEG);
                    double n4 = NormalizeAngle180(Math.Atan2(-R_3_6.M12, R_3_6.M13) * RADTODEG);
                    double n6 = NormalizeAngle180(Math.Atan2(-R_3_6.M21, -R_3_6.M31) * RADTODEG);

                    // Continuity mode: both mirror solutions are checked against limits and
                    // unwrapped toward the previous J4 and J6, and the one moving least from the
                    // previous pose is kept.
                    if (this.AutoAvoidSingularity && hasPrev)
                    {
                        double p4Prev = prevJoints[3];
                        double p5Prev = prevJoints[4];
                        double p6Prev = prevJoints[5];

                        // Kandidat eksplisit agar pilihan selalu konsisten:
                        // 0: Positif (J5 positif), 1: Negatif (J5 negatif)
                        double[,] candidates = new double[2, 3]
                        {
                            { p5, p4, p6 },
                            { n5, n4, n6 }
                        };

                        bool found = false;
                        double bestScore = double.MaxValue;
                        double selJ4 = p4;
                        double selJ5 = p5;
                        double selJ6 = p6;

                        for (int ci = 0; ci < 2; ci++)
                        {
                            double cJ5 = candidates[ci, 0];
                            double cJ4 = candidates[ci, 1];
                            double cJ6 = candidates[ci, 2];

                            // Filter eksplisit sesuai cita-cita: axis 5 (J5) dicek paling dulu
                            if (!IsWithinLimit(4, cJ5)) continue;

                            // Unwrap joint hanya setelah J5 dipastikan masih dalam limit
                            if (!TryUnwrapAngleNearest(cJ4, p4Prev, 3, out double cJ4U)) continue;
                            // A candidate is dropped if J5 is out of limit or if J4 or J6 has no
                            // in-limit turn.
                            if (!TryUnwrapAngleNearest(cJ6, p6Prev, 5, out double cJ6U)) continue;

                            // J4 motion counts 1.2 times as much as J5 or J6 motion. Example:
                            // previous (J4, J5, J6) = (0, 10, 0) against candidate (5, 12, 1)
                            // scores 6 + 2 + 1 = 9.
                            double score = Math.Abs(cJ4U - p4Prev) * 1.2 + Math.Abs(cJ5 - p5Prev) + Math.Abs(cJ6U - p6Prev);
                            // Strict less-than keeps the positive-J5 solution when both candidates
                            // score the same.
                            if (score < bestScore)
                            {
                                bestScore = score;
                                selJ4 = cJ4U;
                                selJ5 = cJ5;
                                selJ6 = cJ6U;
                                found = true;
                            }
                        }

                        // If neither candidate passes, the solution with the smaller |J5| is used
                        // in its principal range without limit checks, so the result can lie
                        // outside the joint limits.
                        if (found)
                        {
                            theta4_deg = selJ4;
                            theta5_deg = selJ5;
                            theta6_deg = selJ6;
                        }
                        else
                        {
                            // Fallback tetap utamakan J5 filter, baru pilih sisi sudut lebih aman
                            if (Math.Abs(p5) <= Math.Abs(n5))
                            {
                                theta4_deg = p4; theta5_deg = p5; theta6_deg = p6;
                            }
                            else
                            {
                                theta4_deg = n4; theta5_deg = n5; theta6_deg = n6;
                            }
                        }

                        // WRIST AUTO-LOCK / SINGULARITY WORKAROUND
                        // Jika posisi terlalu dekat singularitas (J5 mendekati 0), cegah perputaran J4 & J6 cepat (flipping)
                        double absJ5 = Math.Abs(theta5_deg);
                        // Inside the near-singular band, J4's step from the previous pose is
                        // damped and J6 takes up the difference, so J4 does not jump while J5 is
                        // close to 0.
                        if (this.SingularityJ5Deg > 0.0 && absJ5 < this.SingularityJ5Deg)
                        {
                            LastIsNearSingularity = true;
                            
                            double dJ4 = theta4_deg - p4Prev;
                            if (Math.Abs(dJ4) > 0.001)
                            {
                                // Kunci penuh sampai 35% dari threshold (maksimal 0.8 derajat).
                                // Setelah itu, penguncian berkurang secara smooth mengikuti fungsi kuadrat.
                                double fullLockMag = Math.Min(0.8, this.SingularityJ5Deg * 0.35);
                                
                                // factorJ4 scales the J4 step, where 0 holds J4 at its previous
                                // value. Example with threshold 3: fullLockMag = min(0.8, 1.05) =
                                // 0.8; at |J5| = 1.9 ratio = 1.1 / 2.2 = 0.5 and factorJ4 = 0.25,
                                // so J4 moves a quarter of the way. The else-if guard keeps the
                                // divisor positive, and if it fails factorJ4 stays 0.
                                double factorJ4 = 0.0;
                                if (absJ5 <= fullLockMag)
                                {
                                    factorJ4 = 0.0; // Kunci Mutlak penuh (Stabil / Terkunci kaku di dekat singul)
                                }
                                else if (this.SingularityJ5Deg > fullLockMag + 1e-6)
                                {
                                    // Transisi halus frame-by-frame menggunakan fungsi Quadratic Easing
                                    double ratio = (absJ5 - fullLockMag) / (this.SingularityJ5Deg - fullLockMag);
                                    factorJ4 = ratio * ratio;
                                }
                                
                                double effJ4 = p4Prev + dJ4 * factorJ4;
                                
                                if (IsWithinLimit(3, effJ4))
                                {
                                    // Whatever J4 gives up is added to J6, keeping J4 + J6
                                    // unchanged modulo 360; the damped pair is applied only if J4
                                    // stays in limit and J6 has an in-limit turn, otherwise the
                                    // undamped solution stands.
                                    double effRawJ6 = theta6_deg + (theta4_deg - effJ4); // Kompensasi selisih untuk jaga orientasi
                                    
                                    if (TryUnwrapAngleNearest(effRawJ6, p6Prev, 5, out double effJ6))
                                    {
                                        theta4_deg = effJ4;
                                        theta6_deg = effJ6;
                                        LastWristLockApplied = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Tanpa continuity prev-frame, tetap dahulukan J5 filter
                        if (Math.Abs(p5) <= Math.Abs(n5))
                        {
                            // Without continuity, the solution with the smaller |J5| is taken,
                            // positive on a tie; the near-singular flag can be raised, but no
                            // damping happens here.
                            theta4_deg = p4; theta5_deg = p5; theta6_deg = p6;
                        }
                        else
                        {
                            theta4_deg = n4; theta5_deg = n5; theta6_deg = n6;
                        }

                        if (this.SingularityJ5Deg > 0.0 && Math.Abs(theta5_deg) < this.SingularityJ5Deg)
                        {
                            LastIsNearSingularity = true;
                        }
                    }
                }
                else
                {
                    // SINGULARITAS STATIK TERDETEKSI (sinθ5 ≈ 0)
                    LastIsNearSingularity = true;
                    // With sin J5 about 0 the wrist reduces to Rx(J4)*Ry(0 or 180)*Rx(J6), so only
                    // the combination of J4 and J6 read from M23 and M22 is fixed; the sign of M11
                    // chooses J5 = 0 or 180.
                    bool pz_pos = R_3_6.M11 >= 0;
                    theta5_deg = pz_pos ? 0.0 : 180.0;

                    // Rumus Inverse Euler dengan sinθ5 = 0
                    double J4J6Sum = Math.Atan2(R_3_6.M23, R_3_6.M22) * RADTODEG;

                    if (this.AutoAvoidSingularity && hasPrev)
                    {
                        // J4 is held at its previous value, normalized if it is out of limit, and
                        // J6 takes the remainder: the sum minus J4 when J5 is 0, J4 minus the sum
                        // when J5 is 180.
                        double p4Prev = prevJoints[3];
                        double p6Prev = prevJoints[5];

                        // Pertahankan joint4 sebelumnya saat singularity (tidak melompat)
                        theta4_deg = IsWithinLimit(3, p4Prev) ? p4Prev : NormalizeAngle180(p4Prev);
                        
                        // J6 menyesuaikan untuk kompensasi agar orientasi akhir akurat
                        double theorJ6 = (pz_pos ? (J4J6Sum - theta4_deg) : (theta4_deg - J4J6Sum));

                        // If J6 has no in-limit turn, its principal value is used even when
                        // outside the limit.
                        if (TryUnwrapAngleNearest(theorJ6, p6Prev, 5, out double bestJ6))
                            theta6_deg = bestJ6;
                        else
                            theta6_deg = NormalizeAngle180(theorJ6);

                        LastWristLockApplied = true;
                    }
                    else
                    {
                        // Without a previous pose, J4 is set to 0 and J6 carries the whole
                        // combined angle, negated when J5 is 180.
                        theta4_deg = 0.0;
                        double theorJ6 = pz_pos ? J4J6Sum : -J4J6Sum;
                        theta6_deg = NormalizeAngle180(theorJ6);
                    }
                }

                calcAngles[0] = theta1_deg; 
                calcAngles[1] = theta2_deg; 
                calcAngles[2] = theta3_deg;
                calcAngles[3] = theta4_deg; // J4 (Putar ujung alat)
                calcAngles[4] = theta5_deg; // J5 (Goyang Siku)
                calcAngles[5] = theta6_deg; // J6 (Putar ujung alat)

                // Only successful solves reach this point, so failed calls never change the stored
                // pose.
                if (updateInternalState)
                {
                    SetLastJoints(calcAngles);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Merubah Sudut 6 Motor (calcAngles) menjadi Posisi XYZ (0-UFrame/UWF) & Rotasi ABC.
        /// </summary>
        public bool CalculateFK(double[] angles,
                                out double targetX, out double targetY, out double targetZ,
                                out double targetA, out double targetB, out double targetC)
        {
            // Mirrors CalculateIK: the wrist centre comes from planar geometry on J1..J3, the
            // orientation from composing all six rotations, and the tool offset is then added
            // along the first row of that matrix. A null or short angles array is caught and
            // reported as false with every output 0.
            try
            {
                double theta1 = angles[0];
                double theta2 = angles[1];
                double theta3 = angles[2];
                double thetaT4 = angles[3];
                double thetaT5 = angles[4];
                double thetaT6 = angles[5];

                // --- HITUNG FK GEOMETRIS 0 - 3 ---
                double rT1 = theta1 * DEGTORAD;
                // rT3 = 90 - J2 undoes the 90-degree shift applied to J2 in IK, and rT2 =
                // AngleCompensation - J3 undoes the elbow compensation.
                double rT3 = (90.0 - theta2) * DEGTORAD;
                double rT2 = (this.AngleCompensation - theta3) * DEGTORAD;

                // A2D and A3D place the wrist centre in the upper-arm frame; rotating them by rT3
                // gives reach d0W and height h0W, then A1 and D1 are added back and J1 spins the
                // reach around the vertical axis.
                double A2D = A2 + D4 * Math.Sin(rT2);
                double A3D = D4 * -Math.Cos(rT2);

                double d0W = (A2D * Math.Cos(rT3)) - (A3D * Math.Sin(rT3));
                double h0W = (A2D * Math.Sin(rT3)) + (A3D * Math.Cos(rT3));

                double wrist_z = h0W + D1;
                double wrist_x = (d0W + A1) * Math.Cos(rT1);
                double wrist_y = (d0W + A1) * Math.Sin(rT1);


                // --- HITUNG MATRIKS ROTASI AKHIR R0_6 ---
                // Kita akan susun matriks secara berurutan sesuai kinematika kaskada untuk menentukan R0_6:
                // R0_6 = R_0_3 * R_3_4 * R_4_5 * R_5_6
                Matrix4 poseRotZ = Matrix4.CreateRotationZ((float)(theta1 * DEGTORAD));
                Matrix4 baseRotY = Matrix4.CreateRotationY((float)(theta2 * DEGTORAD));
                Matrix4 elbowRotY = Matrix4.CreateRotationY((float)(theta3 * DEGTORAD));
                
                Matrix4 R0_3 = elbowRotY * baseRotY * poseRotZ;

                Matrix4 R3_4 = Matrix4.CreateRotationX((float)(thetaT4 * DEGTORAD));
                Matrix4 R4_5 = Matrix4.CreateRotationY((float)(thetaT5 * DEGTORAD));
                Matrix4 R5_6 = Matrix4.CreateRotationX((float)(thetaT6 * DEGTORAD));

                // Rumus OpenTK row-vector post-multiplication memberikan order Wrist → Base.
                // Sesuai kinematika kaskada forward: R0_6 = R0_3 * R3_4 * R4_5 * R5_6
                // Maka pada OpenTK, harus dituliskan secara berurutan: R5_6 * R4_5 * R3_4 * R0_3
                Matrix4 finalMat = R5_6 * R4_5 * R3_4 * R0_3;

                // --- EKSTRAKSI ROTASI EULER A, B, C (TANPA OFFSET 180) ---
                ExtractEulerABCFromMatrix(finalMat, out targetA, out targetB, out targetC);

                // --- HITUNG POSISI TCP (X, Y, Z) DENGAN MENAMBAHKAN TOOL SHIFT ---
                double x_offset = L_Tool * finalMat.M11; 
                // Same first-row tool direction that IK subtracts; with all joints at 0 finalMat
                // is the identity, so the TCP lies L_Tool further along X than the wrist.
                double y_offset = L_Tool * finalMat.M12;
                double z_offset = L_Tool * finalMat.M13;

                targetX = wrist_x + x_offset;
                targetY = wrist_y + y_offset;
                targetZ = wrist_z + z_offset;

                return true;
            }
            catch
            {
                // Out parameters must be assigned on every path, so the catch zeroes them.
                targetX = 0; targetY = 0; targetZ = 0;
                targetA = 0; targetB = 0; targetC = 0;
                return false;
            }
        }
    }

    /// <summary>
    /// Which elbow branch the SCARA inverse kinematics may choose.
    /// </summary>
    public enum ScaraElbowMode
    {
        /// <summary>
        /// Forces the positive-sine elbow solution and keeps J2 at or above zero, within 1e-6.
        /// </summary>
        PositiveOnly,
        /// <summary>
        /// Forces the negative-sine elbow solution and keeps J2 at or below zero, within 1e-6.
        /// </summary>
        NegativeOnly,
        /// <summary>
        /// Follows the sign of the previous J2 outside a band of ±0.5 degrees; inside the band or
        /// with no previous pose it uses PreferElbowAlt. Example: a previous J2 of -12 keeps the
        /// negative branch, 0.3 falls back to PreferElbowAlt.
        /// </summary>
        LockCurrentSign
    }

    /// <summary>
    /// Planar two-link arm with a linear axis and a yaw joint: XY comes from the two link angles, Z
    /// from the linear axis offset by ZSumOrigine, and the yaw C is the sum of the three rotary
    /// joints.
    /// </summary>
    public class KinematicsSCARA
    {
        public double BaseOffsetX { get; set; }
        public double BaseOffsetY { get; set; }
        /// <summary>
        /// ConfigureFromRobot floors the link lengths at 1e-6 because IK divides by 2 * L1 * L2.
        /// </summary>
        public double L1 { get; set; }
        public double L2 { get; set; }
        public double ZSumOrigine { get; set; }
        /// <summary>
        /// Selects the joint layout: 1 gives [Z, T1, T2, J4], any other value gives [T1, T2, Z,
        /// J4]; index 3 is always the yaw joint.
        /// </summary>
        public int PositionLineaire { get; set; } = 3;
        public ScaraElbowMode ElbowMode { get; set; } = ScaraElbowMode.PositiveOnly;
        /// <summary>
        /// PreferElbowAlt chooses solution index 1 (negative elbow) where the mode leaves the
        /// choice open; AutoNearestBranch only matters when more than one solution is tried.
        /// </summary>
        public bool PreferElbowAlt { get; set; } = false;
        public bool AutoNearestBranch { get; set; } = true;

        /// <summary>
        /// Unlike the six-axis class, an axis with both bounds at 0 is unbounded here rather than
        /// limited to -180..180.
        /// </summary>
        private readonly double[] _minLimits = new double[6];
        private readonly double[] _maxLimits = new double[6];
        private readonly double[] _lastJoints = new double[6];
        private bool _hasLastJoints = false;

        private const double RADTODEG = 57.29577951308232;
        private const double DEGTORAD = 0.017453292519943295;

        public KinematicsSCARA()
        {
            this.PositionLineaire = 3;
            this.BaseOffsetX = 0.0;
            this.BaseOffsetY = 0.0;
            this.L1 = 425.0;
            this.L2 = 375.0;
            this.ZSumOrigine = 193.6;
        }

        /// <summary>
        /// Normalizes the layout selector to 1 or 3 and floors the link lengths; offsets and
        /// ZSumOrigine are taken as given.
        /// </summary>
        public void ConfigureFromRobot(int positionLineaire, double baseOffsetX, double baseOffsetY, double l1, double l2, double zSumOrigine)
        {
            this.PositionLineaire = positionLineaire == 1 ? 1 : 3;
            this.BaseOffsetX = baseOffsetX;
            this.BaseOffsetY = baseOffsetY;
            this.L1 = Math.Max(1e-6, l1);
            this.L2 = Math.Max(1e-6, l2);
            this.ZSumOrigine = zSumOrigine;
        }

        public void SetJointLimits(double[] minLimits, double[] maxLimits)
        {
            for (int i = 0; i < 6; i++) {
                _minLimits[i] = (minLimits != null && minLimits.Length > i) ? minLimits[i] : 0.0;
                _maxLimits[i] = (maxLimits != null && maxLimits.Length > i) ? maxLimits[i] : 0.0;
            }
        }

        /// <summary>
        /// Needs at least four entries and copies up to six, skipping NaN and infinite values, then
        /// marks the pose present.
        /// </summary>
        public void SetLastJoints(double[] joints)
        {
            if (joints == null || joints.Length < 4) return;
            int count = Math.Min(6, joints.Length);
            for (int i = 0; i < count; i++)
            {
                if (!double.IsNaN(joints[i]) && !double.IsInfinity(joints[i])) _lastJoints[i] = joints[i];
            }
            _hasLastJoints = true;
        }

        private double NormalizeAngle180(double angle)
        {
            while (angle > 180.0) angle -= 360.0;
            while (angle <= -180.0) angle += 360.0;
            return angle;
        }

        private bool IsWithinLimit(int axisIdx0To5, double val)
        {
            if (double.IsNaN(val) || double.IsInfinity(val)) return false;
            double minLim = _minLimits[axisIdx0To5];
            double maxLim = _maxLimits[axisIdx0To5];
            if (minLim == 0.0 && maxLim == 0.0) return true;
            return (val >= minLim && val <= maxLim);
        }

        /// <summary>
        /// Works like the six-axis unwrap, with two differences: signConstraint &gt; 0 drops
        /// negative candidates and &lt; 0 drops positive ones, with 1e-6 slack, and without a
        /// previous pose the candidate nearest 0 wins. Example: raw -30, sign +1 and limits 0..360
        /// give 330.
        /// </summary>
        private bool TryUnwrapNearest360(double rawAngle, double prevAngle, bool hasPrev, int axisIdx0To5, out double bestAngle, int signConstraint = 0)
        {
            double a0 = NormalizeAngle180(rawAngle);
            bestAngle = a0;
            bool found = false;
            double bestDist = double.MaxValue;
            
            for (int k = -2; k <= 2; k++)
            {
                double candidate = a0 + k * 360.0;
                if (signConstraint > 0 && candidate < -1e-6) continue;
                if (signConstraint < 0 && candidate > 1e-6) continue;
                if (!IsWithinLimit(axisIdx0To5, candidate)) continue;
                
                double dist = hasPrev ? Math.Abs(candidate - prevAngle) : Math.Abs(candidate);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestAngle = candidate;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Convenience overload that passes the stored pose, if any, as the previous pose and
        /// stores a successful result.
        /// </summary>
        public bool CalculateIK(double targetX, double targetY, double targetZ, double targetC, out double[] calcAngles)
        {
            double[] prev = _hasLastJoints ? _lastJoints : null;
            return CalculateIK(targetX, targetY, targetZ, targetC, prev, out calcAngles, true);
        }

        /// <summary>
        /// Returns false when the XY target is out of reach, the linear axis value is out of limit,
        /// no elbow branch has in-limit joints, or an exception occurs; calcAngles is then
        /// zero-filled. On success, indices 4 and 5 are always 0.
        /// </summary>
        public bool CalculateIK(double targetX, double targetY, double targetZ, double targetC,
                                double[] prevJoints, out double[] calcAngles, bool updateInternalState = true)
        {
            calcAngles = new double[6];
            bool hasPrev = (prevJoints != null && prevJoints.Length >= 4);

            try
            {
                double wcX = targetX - this.BaseOffsetX;
                double wcY = targetY - this.BaseOffsetY;

                double distSq = (wcX * wcX) + (wcY * wcY);
                // Law of cosines for the elbow. With the default L1 425 and L2 375, a target at
                // (800, 0) from the base gives (640000 - 180625 - 140625) / 318750 = 1, a straight
                // arm.
                double cosT2 = (distSq - (this.L1 * this.L1) - (this.L2 * this.L2)) / (2.0 * this.L1 * this.L2);

                // A small tolerance lets targets rounding just past full reach through, and the
                // clamp keeps the square root argument non-negative.
                if (Math.Abs(cosT2) > 1.000001) return false;
                cosT2 = Math.Max(-1.0, Math.Min(1.0, cosT2));

                double sinT2 = Math.Sqrt(Math.Max(0.0, 1.0 - (cosT2 * cosT2)));
                double phi = Math.Atan2(wcY, wcX);

                // Index 0 is the elbow angle with positive sine and index 1 its mirror; ElbowMode
                // decides which indices are tried.
                double[] thetaT2Sols = new double[] { Math.Atan2(sinT2, cosT2), Math.Atan2(-sinT2, cosT2) };

                // Axis slots depend on the layout: value 1 puts Z at 0, T1 at 1 and T2 at 2;
                // otherwise T1 at 0, T2 at 1 and Z at 2.
                int idxThetaT1 = (this.PositionLineaire == 1) ? 1 : 0;
                int idxThetaT2 = (this.PositionLineaire == 1) ? 2 : 1;
                int idxZPos = (this.PositionLineaire == 1) ? 0 : 2;

                // The linear axis value is the target height minus ZSumOrigine, checked against
                // that axis limit before any angle is solved.
                double dtheta3 = targetZ - this.ZSumOrigine;
                if (!IsWithinLimit(idxZPos, dtheta3)) return false;

                // Without a previous pose these read 0, and the unwrap then prefers the turn
                // closest to 0.
                double prev_t1 = hasPrev ? prevJoints[idxThetaT1] : 0.0;
                double prev_t2 = hasPrev ? prevJoints[idxThetaT2] : 0.0;
                double prev_t4 = hasPrev ? prevJoints[3] : 0.0;

                int[] preferredSols;
                int t2SignConstraint = 0;
                switch (this.ElbowMode)
                {
                    case ScaraElbowMode.PositiveOnly:
                        preferredSols = new int[] { 0 };
                        t2SignConstraint = 1;
                        break;
                    case ScaraElbowMode.NegativeOnly:
                        preferredSols = new int[] { 1 };
                        t2SignConstraint = -1;
                        break;
                    case ScaraElbowMode.LockCurrentSign:
                        if (hasPrev && prev_t2 < -0.5)
                        {
                            preferredSols = new int[] { 1 };
                            t2SignConstraint = -1;
                        }
                        else if (hasPrev && prev_t2 > 0.5)
                        {
                            preferredSols = new int[] { 0 };
                            t2SignConstraint = 1;
                        }
                        else
                        {
                            preferredSols = this.PreferElbowAlt ? new int[] { 1 } : new int[] { 0 };
                            t2SignConstraint = this.PreferElbowAlt ? -1 : 1;
                        }
                        break;
                    default:
                        // Reached only for a value outside the three named members: both solutions
                        // are tried with no sign constraint, the preferred one first.
                        preferredSols = this.PreferElbowAlt ? new int[] { 1, 0 } : new int[] { 0, 1 };
                        t2SignConstraint = 0;
                        break;
                }

                bool success = false;
                double bestScore = double.MaxValue;
                double dt1 = 0, dt2 = 0, dt4 = 0;

                foreach (int p in preferredSols)
                {
                    double tT2 = thetaT2Sols[p];
                    double aCos = this.L1 + this.L2 * Math.Cos(tT2);
                    double aSin = this.L2 * Math.Sin(tT2);

                    // Shoulder angle is the target direction minus the angle added by the elbow,
                    // taken from (L1 + L2 cos T2, L2 sin T2).
                    double tT1_rad = phi - Math.Atan2(aSin, aCos);
                    double tT1_deg = tT1_rad * RADTODEG;
                    double tT2_deg = tT2 * RADTODEG;

                    double bT1;
                    bool okT1 = TryUnwrapNearest360(tT1_deg, prev_t1, hasPrev, idxThetaT1, out bT1, 0);
                    if (!okT1) continue;

                    double bT2;
                    bool okT2 = TryUnwrapNearest360(tT2_deg, prev_t2, hasPrev, idxThetaT2, out bT2, t2SignConstraint);
                    if (!okT2) continue;

                    // The yaw joint takes whatever C remains after the two link angles, matching C
                    // = T1 + T2 + J4 in CalculateFK.
                    double raw_t4 = targetC - (bT1 + bT2);
                    double bT4;
                    bool okT4 = TryUnwrapNearest360(raw_t4, prev_t4, hasPrev, 3, out bT4, 0);
                    if (!okT4) continue;

                    // Scoring applies only when two branches are tried, continuity is on and a
                    // previous pose exists; otherwise the first feasible branch in preference
                    // order is taken. The yaw joint weighs 0.25, so turning it counts less than
                    // link motion.
                    if (this.AutoNearestBranch && hasPrev && preferredSols.Length != 1)
                    {
                        double score = Math.Abs(bT1 - prev_t1) * 1.2 + Math.Abs(bT2 - prev_t2) + Math.Abs(bT4 - prev_t4) * 0.25;
                        if (score < bestScore)
                        {
                            bestScore = score;
                            dt1 = bT1;
                            dt2 = bT2;
                            dt4 = bT4;
                            success = true;
                        }
                    }
                    else
                    {
                        dt1 = bT1;
                        dt2 = bT2;
                        dt4 = bT4;
                        success = true;
                        break;
                    }
                }

                if (!success) return false;

                calcAngles[idxZPos] = dtheta3;
                calcAngles[idxThetaT1] = dt1;
                calcAngles[idxThetaT2] = dt2;
                calcAngles[3] = dt4; 
                calcAngles[4] = 0.0;
                calcAngles[5] = 0.0;

                if (updateInternalState)
                {
                    SetLastJoints(calcAngles);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CalculateFK(double[] angles,
                                out double targetX, out double targetY, out double targetZ,
                                out double targetA, out double targetB, out double targetC)
        {
            // Outputs are zeroed first, so an early false return or an exception leaves them at 0.
            targetX = 0.0; targetY = 0.0; targetZ = 0.0;
            targetA = 0.0; targetB = 0.0; targetC = 0.0;

            if (angles == null || angles.Length < 4) return false;

            try
            {
                double dtheta3, dt1, dt2, dt4;
                // Reads the same layout that CalculateIK writes.
                if (this.PositionLineaire == 1)
                {
                    dtheta3 = angles[0]; dt1 = angles[1]; dt2 = angles[2]; dt4 = angles[3];
                }
                else
                {
                    dt1 = angles[0]; dt2 = angles[1]; dtheta3 = angles[2]; dt4 = angles[3];
                }

                double r1 = dt1 * DEGTORAD;
                double r12 = (dt1 + dt2) * DEGTORAD;

                // Two-link planar chain. Example with L1 425, L2 375, zero offsets, T1 0 and T2
                // 90: X is 425 and Y is 375.
                targetX = this.BaseOffsetX + (this.L1 * Math.Cos(r1)) + (this.L2 * Math.Cos(r12));
                targetY = this.BaseOffsetY + (this.L1 * Math.Sin(r1)) + (this.L2 * Math.Sin(r12));
                targetZ = this.ZSumOrigine + dtheta3;

                targetA = 0.0;
                targetB = 0.0;
                // Yaw is the sum of both link angles and the yaw joint, wrapped to (-180, 180].
                targetC = NormalizeAngle180(dt1 + dt2 + dt4);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
