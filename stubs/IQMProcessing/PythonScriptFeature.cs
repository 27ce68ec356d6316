// Stand-in for an IQM processing plugin: it scores a tile with the python script that ProcessingData names.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;
using IQMContracts;

namespace IQMProcessing
{
    public class PythonScriptFeature : IIQMFeature, IIQMFeatureGUI, IIQMFeatureProcessing<double, string>, IIQMLiveMetric, INotifyPropertyChanged
    {
        private string processingData;
        private double? currentScore;
        private IQMFeatureControl control;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DefaultPythonScriptPath { get; set; }

        /// <summary>
        /// Path of the python script that scores a tile.
        /// </summary>
        public string ProcessingData
        {
            get => processingData;
            set
            {
                if (processingData != value)
                {
                    processingData = value;
                    OnPropertyChanged(nameof(ProcessingData));
                }
            }
        }

        public bool ReadyForProcessing => File.Exists(ProcessingData);

        public double? CurrentScore
        {
            get => currentScore;
            private set
            {
                currentScore = value;
                OnPropertyChanged(nameof(CurrentScore));
                OnPropertyChanged(nameof(CanShow));
            }
        }

        public bool CanShow => CurrentScore.HasValue;

        public IQMFeatureControl IQMControl => control ?? (control = CreateControl());

        /// <summary>
        /// Runs the script on the tile with python3 and returns the score that it prints.
        /// </summary>
        public double CalculateMetric(string tilePath)
        {
            var startInfo = new ProcessStartInfo("python3", $"\"{ProcessingData}\" \"{tilePath}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{ProcessingData} failed on {tilePath} with exit code {process.ExitCode}.");
                }
                CurrentScore = double.Parse(output.Trim(), CultureInfo.InvariantCulture);
            }
            return CurrentScore.Value;
        }

        /// <summary>
        /// Writes out the rows of the result file.
        /// </summary>
        public void Show(string csvPath)
        {
            foreach (string row in File.ReadAllLines(csvPath))
            {
                Console.WriteLine(row);
            }
        }

        private IQMFeatureControl CreateControl()
        {
            var scriptBox = new TextBox();
            scriptBox.SetBinding(TextBox.TextProperty, new Binding(nameof(ProcessingData)) { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return new IQMFeatureControl { Content = scriptBox };
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
