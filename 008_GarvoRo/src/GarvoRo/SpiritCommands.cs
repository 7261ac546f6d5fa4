namespace GarvoRo
{
    public enum SpiritCommands
    {
             None,
             Pencil,//铅笔
             Ellipse,//椭圆
             Rectage,//矩形
             Triangle,//三角形
             Erasing,//橡皮擦
             Writing,//手写
             Selection,//选择
             Gesture,//手势
             Enpencil,//荧光笔
             Recording,//录制
             Openning, //打开
             Zooming,//放大镜
             UpScreen,//向上走屏
             DownScreen,//向下走屏
             Echelon, //梯队
             Select, //选择一下
             Line,//直线
             Pentagon,//五边形
             Hexagon,//六边形
             Sphere,//球
             Cube,//立方体
             Cylinder,//圆柱
             Cone,//圆锥
             Sector,//扇形
             Text,//文本
             BackColor,//背景色
             ForeColor,//笔色

    }
}
