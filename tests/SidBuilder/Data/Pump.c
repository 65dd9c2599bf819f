/* A tiny device application: its parameters, as the SID builder reads them from the object file. */
typedef enum { Off, Manual, Auto } PumpMode;
typedef struct { unsigned short Identifier; unsigned char Severity; _Bool Latched; } PumpEvent;
struct Limits { float Low; float High; };

volatile int Speed = 1500;
unsigned char Enabled;
_Bool Running;
float Pressure;
double Flow;
PumpMode Mode = Auto;
char Label[16];
unsigned short ToolCmd;
struct Limits Limit;
PumpEvent Alarms[8];
unsigned int AlarmState;
const unsigned short Version = 3;

void _start(void) { }
