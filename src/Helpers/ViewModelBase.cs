/*
 * Base for view models. It raises PropertyChanged, and through a property-to-commands map filled
 * by RegisterCommandForProperty it asks dependent commands to re-evaluate whenever that property
 * changes. SetProperty writes a backing field and triggers both.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace PrinoZo.Helpers;

public class ViewModelBase : INotifyPropertyChanged
{
    private readonly Dictionary<string, List<ICommand>> _propertyToCommandsMap = new Dictionary<string, List<ICommand>>();
    public ViewModelBase()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        // Verifica se existem comandos associados a essa propriedade e os reavalia
        if (name != null && _propertyToCommandsMap.TryGetValue(name, out var commands))
        {
            // Only AsyncRelayCommand instances are re-raised; other ICommand types in the list are
            // not notified here.
            foreach (var command in commands)
            {
                if (command is AsyncRelayCommand asyncRelayCommand)
                {
                    asyncRelayCommand.RaiseCanExecuteChanged();
                }
            }
        }
    }

    protected void RegisterCommandForProperty(string propertyName, ICommand command)
    {
        if (!_propertyToCommandsMap.ContainsKey(propertyName))
        {
            _propertyToCommandsMap[propertyName] = new List<ICommand>();
        }

        // Registering the same command twice for one property keeps a single entry.
        if (!_propertyToCommandsMap[propertyName].Contains(command))
        {
            _propertyToCommandsMap[propertyName].Add(command);
        }
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // An equal value leaves the field unchanged, raises nothing and returns false.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        OnPropertyChanged(propertyName);

        return true;
    }
}
