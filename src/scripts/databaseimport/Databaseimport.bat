@echo off
rem Importe une base de donnees dans EllaDex. Lance par ParametresViewModel.ImportDatabase avec :
rem   %1 le chemin du programme, %2 le fichier .db choisi.
set "APP=%~1"
set "APPNAME=%~nx1"
set "DATADIR=%LOCALAPPDATA%\DralaTix\Data"

rem Attendre que le programme soit ferme
:attente
tasklist /FI "IMAGENAME eq %APPNAME%" | find /I "%APPNAME%" >nul
if not errorlevel 1 (
    timeout /t 1 /nobreak >nul
    goto attente
)

rem Copier la base sous son propre nom dans le dossier Data, ou le programme lit Private.db
rem et la base de chaque utilisateur
if not exist "%DATADIR%" mkdir "%DATADIR%"
copy /Y "%~2" "%DATADIR%\%~nx2" >nul

rem Relancer le programme
start "" "%APP%"
