@echo off
rem Installe une mise a jour d'EllaDex. Lance par ParametresViewModel.InstallUpdate avec :
rem   %1 le chemin du programme, %2 l'archive zip telechargee.
set "APP=%~1"
set "APPNAME=%~nx1"
set "APPDIR=%~dp1"
set "ZIP=%~2"

rem Attendre que le programme soit ferme
:attente
tasklist /FI "IMAGENAME eq %APPNAME%" | find /I "%APPNAME%" >nul
if not errorlevel 1 (
    timeout /t 1 /nobreak >nul
    goto attente
)

rem Extraire l'archive par-dessus le dossier du programme
powershell -NoProfile -ExecutionPolicy Bypass -Command "Expand-Archive -LiteralPath '%ZIP%' -DestinationPath '%APPDIR%' -Force"

rem Relancer le programme
start "" "%APP%"
