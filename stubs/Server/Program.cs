// Stands in for the app's backend (Flask API + CGI scripts): starts the replacement server and
// keeps it running until Ctrl+C. Settings: TALLAREN_FLASK_PORT (5000), TALLAREN_CGI_PORT (80),
// TALLAREN_SERVER_DATA (uploads; default a temporary folder), TALLAREN_PICTOGRAMAS (the bank).
using Microsoft.Extensions.Hosting;
using TallaRen.Server;

Backend.Start().WaitForShutdown();
