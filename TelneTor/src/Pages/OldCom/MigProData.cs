/*
 * Holds the values that the migration progress page binds to: target name, progress, speed,
 * remaining time, file name, current step text and app details. Each setter stores its value and
 * raises PropertyChanged with its property name through OnPropertyChanged. There is no equality
 * check, so every assignment notifies the bindings, even when the value is unchanged.
 */
using System.ComponentModel;

namespace TelneTor.Pages.OldCom
{
    public class MigProData : INotifyPropertyChanged
    {
        public MigProData()
        {
        }
        //私有变量
        private string targetComName;
        private double process;
        private string speed;
        private string remainder;
        private string fileName;
        /// <summary>
        /// Backs CurStepInfo despite its different name.
        /// </summary>
        private string stateInfo;

        private string appInfo;
        private string appPro;

        //声明事件
        public event PropertyChangedEventHandler PropertyChanged;
        //声明事件触发函数
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscriber the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        //set,get
        public string TargetComName
        {
            get
            {
                return targetComName;
            }
            set
            {
                targetComName = value;
                // The string passed must match the property name exactly, or bound controls will
                // not refresh.
                this.OnPropertyChanged(new PropertyChangedEventArgs("TargetComName"));
            }
        }
        public double Process
        {
            get
            {
                return process;
            }
            set
            {
                process = value;
                // Process is a double; MigOutProPage assigns it percent values capped at 100.
                this.OnPropertyChanged(new PropertyChangedEventArgs("Process"));
            }
        }
        public string Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Speed"));
            }
        }
        public string Remainder
        {
            get
            {
                return remainder;
            }
            set
            {
                remainder = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Remainder"));
            }
        }
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("FileName"));
            }
        }
        public string CurStepInfo
        {
            get
            {
                return stateInfo;
            }
            set
            {
                stateInfo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CurStepInfo"));
            }
        }
        public string AppInfo
        {
            get
            {
                return appInfo;
            }
            set
            {
                appInfo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("AppInfo"));
            }
        }
        public string AppPro
        {
            get
            {
                return appPro;
            }
            set
            {
                appPro = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("AppPro"));
            }
        }
    }
}
