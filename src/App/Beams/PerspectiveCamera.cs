/*
 * Holds a perspective camera's settings in public fields and turns them into cached matrices on
 * each call to UpdateMatrices: projection, view, its inverse, a viewport mapping from normalized
 * device coordinates to screen space, and the combined view-projection. The screen projection,
 * both pick-ray methods and the corner query all read those cached matrices, so UpdateMatrices
 * must run after Position, Target, Up, the lens fields or Viewport change and before any of them.
 * The shared BoundingFrustum and the culling matrix change only when the view-projection moves
 * past a tolerance, and the flag that records this is exposed to callers.
 */
using System;
using System.Linq;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Beams
{
    /// <summary>
    /// View
    /// </summary>
    public sealed class PerspectiveCamera
    {

            #region Fields

            /// <summary>
            /// effect
            /// </summary>
            private IEffect effect;

            /// <summary>
            /// view matrix
            /// </summary>
            private Matrix viewMatrix;

            /// <summary>
            /// inverse view matrix
            /// </summary>
            private Matrix inverseViewMatrix;

            /// <summary>
            /// viewport matrix
            /// </summary>
            private Matrix viewportMatrix;

            /// <summary>
            /// sum of view and projection matrices
            /// </summary>
            private Matrix viewAddProjectionMatrix;

            /// <summary>
            /// Projection matrix
            /// </summary>
            private Matrix projectionMatrix;

            /// <summary>
            /// View Projection matrix
            /// </summary>
            private Matrix viewProjectionMatrix;

            /// <summary>
            /// culling matrix
            /// </summary>
            private Matrix cullingMatrix;


            /// <summary>
            /// camera position
            /// </summary>
            public Vector3 Position;

            /// <summary>
            /// camera target
            /// </summary>
            public Vector3 Target;

            /// <summary>
            /// up direction
            /// </summary>
            public Vector3 Up;

            /// <summary>
            /// vertical field of view
            /// </summary>
            public Single FieldOfView;

            /// <summary>
            /// near plane distance
            /// </summary>
            public Single NearPlane;

            /// <summary>
            /// far plane distance
            /// </summary>
            public Single FarPlane;

            /// <summary>
            /// aspect ratio
            /// </summary>
            public Single AspectRatio;

            /// <summary>
            /// whether the view projection matrix is unchanged
            /// </summary>
            private bool isStable;


            /// <summary>
            /// camera viewport
            /// </summary>
            public BoundsRect Viewport;



            /// <summary>
            /// camera frustum (object clipping area)
            /// </summary>
            private BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);

            /// <summary>
            /// cube array of camera clipping area
            /// </summary>
            private Vector3[] frustumCorners = new Vector3[8];

            #endregion
            #region Constructors
            /// <summary>
            /// Position and Target both start at the zero vector, so callers must set them to
            /// different points before UpdateMatrices builds a look-at view.
            /// </summary>
            public PerspectiveCamera()
            {
                Up = Vector3.Up;
                FieldOfView = MathHelper.PiOver4;
                NearPlane = 1f;
                FarPlane = 1000f;
                AspectRatio = 1f;
            }
            #endregion

            #region Properties
            /// <summary>
            /// view matrix
            /// </summary>
            public Matrix GetView()
            {
                // Each getter returns the value cached by the last UpdateMatrices call; before the
                // first call the matrices are all zero.
                return viewMatrix;
            }

            /// <summary>
            /// Perspective transform matrix
            /// </summary>
            public Matrix GetProjection()
            {
                return projectionMatrix;
            }

            /// <summary>
            /// set perspective transform matrix
            /// </summary>
            public void SetProjection(Matrix value)
            {
                // UpdateMatrices rebuilds the projection from FieldOfView, AspectRatio, NearPlane
                // and FarPlane, so a matrix set here lasts only until the next update.
                projectionMatrix = value;
            }

            /// <summary>
            /// VP matrix
            /// </summary>
            public Matrix GetViewProjection()
            {
                return viewProjectionMatrix;
            }

            /// <summary>
            /// culling matrix
            /// </summary>
            public Matrix GetCullingMatrix()
            {
                return cullingMatrix;
            }

            /// <summary>
            /// whether the view projection matrix is unchanged
            /// </summary>
            public bool GetIsStable()
            {
                return isStable;
            }
            #endregion

            #region Methods

            /// <summary>
            /// 创建视口变换矩阵
            /// </summary>
            /// <param name="perspective">变换矩阵</param>
            private void CreateProjectionMatrix(out Matrix perspective)
            {
                // Half-extents and centre of Viewport; e.g. Width 800, Height 600 at X 0, Y 0
                // gives cx 400, cy 300, x 400, y 300, so NDC (-1, 1) maps to (0, 0) and (1, -1)
                // maps to (800, 600), with Y negated so that NDC up points down the screen.
                float cx = Viewport.Width / 2;
                float cy = Viewport.Height / 2;
                float x = Viewport.X + cx;
                float y = Viewport.Y + cy;

                // 方式一：  通过自己的计算方式进行设置
                perspective = new Matrix(cx, 0, 0, 0,
                                         0, -cy, 0, 0,
                                         0, 0, 1, 0,
                                         x, y, 0, 1);
            }
            /// <summary>
            /// 设置摄像机
            /// </summary>
            /// <param name="camera">摄像机</param>
            public void UpdateMatrices(OrbitCamera camera)
            {
                // 透视变换
                projectionMatrix = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(FieldOfView,
                                                                AspectRatio, NearPlane, FarPlane);

                // view
                 Matrix.CreateLookAt(ref Position, ref Target, ref Up, out viewMatrix);
                // The viewport matrix is rebuilt from Viewport on every update, so a resize takes
                // effect only after the next call.
                CreateProjectionMatrix(out viewportMatrix);

                // 求逆观察矩阵
                Matrix.Invert(ref viewMatrix, out inverseViewMatrix);

                // view+projection Matrix
                Microsoft.Xna.Framework.Matrix.Add(ref viewMatrix, ref projectionMatrix, out viewAddProjectionMatrix);

                // view project
                Microsoft.Xna.Framework.Matrix.Multiply(ref viewMatrix, ref projectionMatrix, out viewProjectionMatrix);

                // 判断是否有新矩阵
                isStable = MatrixHelper.AreNearlyEqual(ref cullingMatrix, ref viewProjectionMatrix, 0.0001f, 0.01f);
                // The comparison is against the last recorded culling matrix, not the previous
                // frame, so small per-frame drifts cannot build up past the tolerance without the
                // frustum being refreshed; while stable, frustum keeps the older matrix.
                if (!isStable)
                {
                    // 新矩阵：记录
                    cullingMatrix = viewProjectionMatrix;

                    // 摄像机裁剪
                    frustum.Matrix = viewProjectionMatrix;
                }
            }

            /// <summary>
            /// 相机裁剪
            /// </summary>
            /// <param name="iBoundingSphere">裁剪范围</param>
            /// <returns>是否可见</returns>
            public bool IsSphereVisible(ref BoundingSphere iBoundingSphere)
            {
                ContainmentType iContainmentType;

                // 检测对象与相机裁剪区域的包含关系，Intersects
                frustum.Contains(ref iBoundingSphere, out iContainmentType);

                // Both Intersects and Contains count as visible; only a sphere wholly outside the
                // frustum is culled.
                return iContainmentType != ContainmentType.Disjoint;
            }

            /// <summary>
            /// 转换到投影窗口：轴坐标投影到投影坐标
            /// </summary>
            /// <param name="location">轴坐标</param>
            /// <returns>投影坐标</returns>
            public Vector2 ProjectToScreen(Vector3 location)
            {
                // The depth component from ToScreen is dropped.
                Vector3 screen = ToScreen(location);
                return new Vector2(screen.X, screen.Y);
            }

        /// <summary>
        /// 结构体转换到屏幕坐标
        /// </summary>
        /// <param name="point">深度点</param>
        /// <param name="screenPoint">屏幕坐标</param>
        public void ProjectToScreen(
            ref PositionScale point, out PositionScale screenPoint)
            {
                // 数值拷贝，不会影响不同的对象不会互相影响
                screenPoint = point;

                // screenPoint starts with point's values and is transformed by the in-place
                // overload.
                ProjectToScreen(ref screenPoint);
            }

            /// <summary>
            /// 转换到屏幕坐标
            /// </summary>
            /// <param name="point">深度点</param>
            public void ProjectToScreen(ref PositionScale point)
            {
            // 位置
            Microsoft.Xna.Framework.Vector3 location = point.Position;

            // 大小
            Single size = point.Scale;

            // 转换到屏幕坐标
            point.Position = ToScreen(location);

                // An infinite size passes through unchanged, skipping the distance-based scaling
                // below.
                if (Single.IsPositiveInfinity(size))
                {
                    point.Scale = Single.PositiveInfinity;
                    return;
                }

                // The distance uses the original world location captured before Position was
                // overwritten, measured from the camera's current Position field.
                Vector3 cameraLoc = location - Position;
                Single viewLength = cameraLoc.Length();

                // Screen scale is size divided by distance times field of view, times viewport
                // width; e.g. size 2, distance 10, FieldOfView π/4 ≈ 0.785 and Width 800 give 2 /
                // 7.85 × 800 ≈ 204. A point exactly at the camera gives a zero divisor, so the
                // float result is infinity, or NaN when size is also zero.
                point.Scale = size / (viewLength * FieldOfView) * Viewport.Width;
            }

            /// <summary>
            /// 射线Pick，原点是屏幕坐标，透视方向和摄像机一致
            /// </summary>
            /// <param name="screenCoords">屏幕坐标</param>
            /// <param name="pickRay">拾取结果射线</param>
            public void GetPickRay(ref Microsoft.Xna.Framework.Vector2 screenCoords, out Microsoft.Xna.Framework.Ray pickRay)
            {
                // 移动矩阵
                Microsoft.Xna.Framework.Matrix transMat;
                // screenCoords is treated as an offset in camera units, not pixels, with Y scaled
                // by Height/Width. Multiplying by the inverse view places the origin at Position +
                // X·right + Y'·up, so (0, 0) yields a ray starting at the camera.
                Microsoft.Xna.Framework.Matrix.CreateTranslation(screenCoords.X, screenCoords.Y *Viewport.Height / Viewport.Width /*width*/, 0f, out transMat);
                Microsoft.Xna.Framework.Matrix rayMatrix;
                Microsoft.Xna.Framework.Matrix.Multiply(ref transMat, ref inverseViewMatrix, out rayMatrix);

                // The fourth row of rayMatrix is the offset origin; the negated third row is the
                // camera's forward axis, so every ray from this method points the same way
                // regardless of screenCoords.
                pickRay = new Microsoft.Xna.Framework.Ray(new Vector3(rayMatrix.M41, rayMatrix.M42, rayMatrix.M43), new Vector3(-rayMatrix.M31, -rayMatrix.M32, -rayMatrix.M33));
            }

            /// <summary>
            /// 射线Pick，和DrectX完全类似，采用的公式进行拾取
            /// 不支持正交投影时候的拾取
            /// </summary>
            /// <param name="screenCoords">屏幕坐标</param>
            /// <param name="pickRay">射线结果</param>
            public void GetPickRayFromScreen(ref Microsoft.Xna.Framework.Vector2 screenCoords, out Microsoft.Xna.Framework.Ray pickRay)
            {
            // The three inverses undo the viewport, projection and view steps in that order,
            // mapping screen space back to world space.
            Microsoft.Xna.Framework.Matrix ivProj;
                Matrix.Invert(ref projectionMatrix, out ivProj);

                Microsoft.Xna.Framework.Matrix ivViewport;
                Matrix.Invert(ref viewportMatrix, out ivViewport);

                Microsoft.Xna.Framework.Matrix result;
                Matrix.Multiply(ref ivViewport, ref ivProj, out result);
                Matrix.Multiply(ref result, ref inverseViewMatrix, out result);


                // A depth of 1 selects the far plane after the inverse projection, which gives a
                // second point on the ray besides the camera position.
                var screenLoc = new Microsoft.Xna.Framework.Vector3(screenCoords.X,
                                                                   screenCoords.Y,
                                                                   1);
                Vector4 h = Vector4.Transform(screenLoc, result);
                // Dividing by W completes the inverse perspective divide.
                Vector3 testPoint = new Vector3(h.X, h.Y, h.Z) / h.W;

                // The direction runs from the camera's current Position through the far-plane
                // point, so Position must match the view used in the last UpdateMatrices.
                Vector3 lineDir = testPoint - Position;
                lineDir = VectorHelper.Normalized(ref lineDir);
                // The origin is moved out to the near plane distance along the ray, so hits
                // between the camera and the near plane are not reported.
                pickRay.Position = (this.Position + lineDir * NearPlane);
                pickRay.Direction = lineDir;
            }

            /// <summary>
            /// 轴坐标经投影、透视除法和视口变换到屏幕坐标
            /// </summary>
            private Vector3 ToScreen(Vector3 location)
            {
                // Homogeneous transform by the view-projection; W carries the depth used for the
                // perspective divide, and a point on the camera plane has W zero.
                Vector4 h = Vector4.Transform(location, viewProjectionMatrix);
                // After dividing by W the point is in NDC, and the viewport matrix maps X and Y to
                // screen pixels while leaving Z as depth.
                return Vector3.Transform(new Vector3(h.X, h.Y, h.Z) / h.W, viewportMatrix);
            }

            /// <summary>
            /// 获取裁剪的范围
            /// </summary>
            /// <param name="frustum">裁剪范围</param>
            internal void GetFrustum(out BoundingFrustum frustum)
            {
                // BoundingFrustum is a class, so the caller receives the same instance that
                // UpdateMatrices updates in place.
                frustum = this.frustum;
            }

            /// <summary>
            /// 获取相机裁剪区域的长方形
            /// </summary>
            /// <returns>长方形区域</returns>
            public void GetFrustumBounds(out BoundingFrustum frustum, out AABox2 rect)
            {
                frustum = this.frustum;
                // The eight corners are written into a reused field array, so concurrent callers
                // would overwrite each other's corners.
                frustum.GetCorners(frustumCorners);

                // 计算水平裁剪区域：x维度，z维度
                rect = new AABox2(frustumCorners[0].X, frustumCorners[0].Z);
                // The rectangle is seeded from corner 0 and then given the X and Z of the
                // remaining seven corners, projecting the frustum onto the horizontal plane.
                for (int i = 1; i < frustumCorners.Length; i++)
                {
                    rect.ClampPoint(frustumCorners[i].X, frustumCorners[i].Z);
                }
            }

            /// <summary>
            /// 获取裁剪区域的立方体
            /// </summary>
            /// <param name="corners">裁剪区域的顶点</param>
            public void GetFrustumCorners(ref Vector3[] corners)
            {
                // A fresh frustum built from the current view-projection reflects the latest
                // update even when isStable left the cached frustum unchanged; corners must hold
                // at least eight elements.
                BoundingFrustum camerafrustum = new BoundingFrustum(viewProjectionMatrix);
                camerafrustum.GetCorners(corners);
            }

            /// <summary>
            /// 水平状态的时候的函数：获取摄像机位置，目标位置，摄像机方向
            /// </summary>
            /// <param name="cameraLocation">摄像机位置</param>
            /// <param name="targetLocation">目标位置</param>
            /// <param name="cameraDirection">摄像机方向</param>
            internal void GetCameraAxes(out Vector3 cameraLocation, out Vector3 targetLocation, out Vector3 cameraDirection)
            {
                cameraLocation = Position;
                targetLocation = Target;
                // When Target equals Position the difference is the zero vector and normalizing it
                // yields NaN components.
                cameraDirection = Vector3.Normalize(Target - Position);

            }
            #endregion
    }
}
