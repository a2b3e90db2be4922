// The modern interface's services live in the UnderworldExporter namespace; the scripts outside it
// reach them under the plain name.
global using UWModernUi = UnderworldExporter.UWModernUi;
