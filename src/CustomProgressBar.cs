using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VLauncher
{
    /// <summary>
    /// 배경 이미지 위에 로딩 이미지를 값의 비율만큼 보여주는 프로그레스바
    /// </summary>
    public class CustomProgressBar
    {
        private Image _back;
        private Image _loading;

        public double Minimum;
        public double Maximum;

        public CustomProgressBar(Image back, Image loading)
        {
            _back = back;
            _loading = loading;
        }

        public void SetValue(double value)
        {
            double rate = 0;
            if (Maximum > Minimum)
            {
                rate = (value - Minimum) / (Maximum - Minimum);
            }

            // 배경 이미지 너비 중 rate 만큼만 로딩 이미지를 보여준다
            _loading.Clip = new RectangleGeometry(new Rect(0, 0, _back.ActualWidth * rate, _back.ActualHeight));
        }
    }
}
