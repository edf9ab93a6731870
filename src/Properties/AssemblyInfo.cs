// log4net reads its configuration from TcpClientTester.exe.config (App.config) at start.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
