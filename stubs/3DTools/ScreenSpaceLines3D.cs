// Stand-in for 3DTools' ScreenSpaceLines3D: draws each pair of Points as a thin flat band of
// Color, Thickness hundredths of a unit wide in the view plane (the real one keeps the width in pixels).
using System.Collections.Specialized;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace _3DTools
{
    public class ScreenSpaceLines3D : ModelVisual3D
    {
        private Color color = Colors.Black;
        private double thickness = 1;

        public ScreenSpaceLines3D()
        {
            Points = new Point3DCollection();
            Points.Changed += (s, e) => Rebuild();
        }

        public Point3DCollection Points { get; private set; }

        public Color Color
        {
            get { return color; }
            set { color = value; Rebuild(); }
        }

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; Rebuild(); }
        }

        private void Rebuild()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            double half = thickness / 200;
            for (int i = 0; i + 1 < Points.Count; i += 2)
            {
                Point3D a = Points[i], b = Points[i + 1];
                // The band widens only in the XY plane, so a segment parallel to the Z axis is
                // skipped. The real control turns its lines to face the camera.
                Vector3D side = Vector3D.CrossProduct(b - a, new Vector3D(0, 0, 1));
                if (side.Length == 0)
                    continue;
                side.Normalize();
                side *= half;
                int n = mesh.Positions.Count;
                mesh.Positions.Add(a - side);
                mesh.Positions.Add(a + side);
                mesh.Positions.Add(b + side);
                mesh.Positions.Add(b - side);
                foreach (int k in new[] { 0, 1, 2, 0, 2, 3 })
                    mesh.TriangleIndices.Add(n + k);
            }
            Material material = new EmissiveMaterial(new SolidColorBrush(color));
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }
}
