/*
 * Pairs a serial number with the command that removes it. A container holds a serial string
 * together with its view model.
 */
using Core.TelriLia;

namespace Core.Elements;
public class SerialViewModel
{
    public string SerialNumber {get;set;}
    public Command RemoveSerialCommand {get;set;}

    public SerialViewModel(string serial, Command removeCommand)
    {
        SerialNumber = serial;
        RemoveSerialCommand = removeCommand;
    }

}

public class SerialViewModelContainer
{
    public string SN;
    public SerialViewModel SVM;

    public SerialViewModelContainer(string serial, SerialViewModel serialView)
    {
        SN = serial;
        SVM = serialView;
    }
}
