        .org $2000
        .byte 1, $ff, 'A', "BC"         ; 01 ff 41 42 43
        .b 2                            ; 02
        .word $1234, $2000              ; 34 12 00 20
        .w 5                            ; 05 00
        .lobyte $1234, $5678            ; 34 78
        .hibyte $1234, $5678            ; 12 56
        .text "Hi!"                     ; 48 69 21
        .t "a"                          ; 61
        .stext "Az 1"                   ; 01 1a 20 31
        .storage 3, $ee                 ; ee ee ee
        .ds 2                           ; 00 00
        .fill 1, 7                      ; 07
        .align 4                        ; ea ea
        .byte $99                       ; 99
        .align 8, $00                   ; 00 x 7
VALUE   .equ 7
COUNT   .var $55
        .byte VALUE, COUNT              ; 07 55
