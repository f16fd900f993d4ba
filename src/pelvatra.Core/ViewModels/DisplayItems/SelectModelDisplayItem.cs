/*
 * Represents one selectable model entry in the model viewer: a name, a preview image path and the
 * model files behind it. OpenCommand passes the name and the model files to the parent view
 * model's LoadModelsAsync.
 */
using pelvatra.Core.Graphics;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class SelectModelDisplayItem : MvxNotifyPropertyChanged
    {
        private ModelViewerViewModel parentViewModel;
        private ModelInfo[] models;

        /// <summary>
        /// models is a params array, so calling the constructor with no ModelInfo arguments stores
        /// an empty array rather than null.
        /// </summary>
        public SelectModelDisplayItem(ModelViewerViewModel parentViewModel, string name, string displayImagePath, params ModelInfo[] models)
        {
            this.parentViewModel = parentViewModel;
            this.models = models;
            this.ModelName = name;
            this.DisplayImagePath = displayImagePath;
        }

        public string ModelName { get; private set; }

        public string DisplayImagePath { get; private set; }

        public ModelInfo[] Models { get { return models; } }

        public ICommand OpenCommand
        {
            get
            {
                return new MvxCommand(
                  async () =>
                  {
                      await this.parentViewModel.LoadModelsAsync(ModelName, models);
                  });
            }
        }
    }
}
