/*
 * Plain data containers for a 3D machine model. A Machine3D holds an array of Element3D parts, an
 * offset and a 3x3 matrix. Each Element3D carries an origin, axis settings with min/max limits, a
 * color and a triangle mesh built from Point3 vertices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public struct Point3 // (-x) to (+x) Right/Left, (+y) to (-y) Back/Forward, (-z) to (+z) Up/Down  //ทิศทางการเคลื่อนที่ของ robot; 
    {
        public double X, Y, Z;

        public Point3(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }
    }

    public struct CouleurRVB
    {
        public int Rouge, Vert, Bleu;
    }

    public struct Triangle3
    {
        public Point3[] S;
        /// <summary>
        /// The default Triangle3 leaves S null; this constructor allocates the three vertex slots,
        /// each starting at (0, 0, 0).
        /// </summary>
        public Triangle3(bool init)
        {
            S = new Point3[3];
        }
    }
    public class Element3D
    {
        public string Name { get; set; }            //ชื่อไฟล์
        public string Fichier { get; set; }         //Object raw data ; มีข้อมูลพิกัด  พื้นผิว จุดยอด เพื่อทำการตัดเฉือน ; Vector
        public Point3 Origine { get; set; }         //จุดเริงต้น อ้างอิง ระนาบ 
        public int Type_axe { get; set; }           //การว่างแนวแกนของมันแบบ array 1 กับ 0;  ไว้ใช้ดูความขนาน
        public Point3 Vecteur { get; set; }         //การกระจัดกระจายของจุดพิกัดของมันแบบ array 1 กับ 0  ไว้ใช้ดูความขนาน
        public double Valeur_axe { get; set; }      //ค่าการเคลื่อนที่ ; ระบบการทำงาน; Integrate Do-while
        public CouleurRVB Color { get; set; }       //ในระบบจะแบ่งสีให้เป็นจำนวนนับ ตามหน้าที่การทำงาน; Int + struct
        public double MiniAxe { get; set; }         //Min ของ แกน
        public double MaxiAxe { get; set; }         //Max ของ แกน 
        /// <summary>
        /// Mesh is null until assigned, so readers must check it before indexing.
        /// </summary>
        public Triangle3[] Mesh { get; set; }
        public Element3D() //constructor ไว้ใช้ populate object
        {
        }
    }
    public class Machine3D
    {
        public string Name { get; set; }                    //ชื่อ
        public int Type { get; set; }
        /// <summary>
        /// Point3 is a struct, so the getter returns a copy; assign a whole new Point3 to change
        /// the offset.
        /// </summary>
        public Point3 Decalage { get; set; } = new Point3(0, 0, 0);             // offset จาก Origine
        /// <summary>
        /// Each Machine3D gets its own identity matrix, so it applies no rotation until replaced.
        /// </summary>
        public double[,] MatriceTrans { get; set; } = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 }, };     // เมตริกซ์
        public int NB_axe { get; set; }                     // จำนวนแกน
        public Element3D[] Element { get; set; }            // วัตถุ
        public Machine3D()
        {
            // มันจะจัด จากการ import data 
        }
    }
}
